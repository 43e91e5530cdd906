/*
 * Wraps System.IO.Directory calls so that failures are swallowed and show up only as default
 * results: false from Exists, an empty array from GetFiles, null from Create, and nothing from
 * Delete. MakeWriteableDir builds on these. A missing directory is created with allow rules for
 * Administrators (full control) and IIS_WPG (modify). An existing directory gets the IIS_WPG rule
 * added to its current access list.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
namespace NorleRio 
{
    public static class myDirectory
    {
        public static Boolean Exists(string DirectoryName)
        {
            Boolean returParam = false;
            try
            {
                returParam = Directory.Exists(DirectoryName);
            }
            catch { }
            return returParam;
        }
        /// <summary>
        /// Directory.Delete without the recursive flag fails on a non-empty directory, and that
        /// failure is ignored, so the directory may still exist afterwards.
        /// </summary>
        public static void Delete(string DirectoryName)
        {
            try
            {
                Directory.Delete(DirectoryName);
            }
            catch { }
        }
        public static string[] GetFiles(string path)
        {
            // Starts as an empty array, so a missing or unreadable path yields zero entries rather
            // than null.
            string[] returParam = new string[] {};
            try
            {
                returParam = Directory.GetFiles(path);
            }
            catch { }
            return returParam;
        }
        public static string[] GetFiles(string path, string searchPattern)
        {
            string[] returParam = new string[] { };
            try
            {
                returParam = Directory.GetFiles(path, searchPattern);
            }
            catch { }
            return returParam;
        }
        public static DirectoryInfo Create(string DirectoryName)
        {
            DirectoryInfo returParam = null;
            try
            {
                 returParam = Directory.CreateDirectory(DirectoryName);
            }
            catch { }
            return returParam;
        }
        public static DirectoryInfo Create(string DirectoryName, DirectorySecurity di)
        {
            DirectoryInfo returParam = null;
            try
            {
                returParam = Directory.CreateDirectory(DirectoryName, di);
            }
            catch { }
            return returParam;
        }
        /// <summary>
        /// The CreateDirectory overloads only forward to Create and give the same null-on-failure
        /// result.
        /// </summary>
        public static DirectoryInfo CreateDirectory(string DirectoryName, DirectorySecurity di)
        {
            return Create(DirectoryName, di);
        }
        public static DirectoryInfo CreateDirectory(string DirectoryName)
        {
            return Create(DirectoryName);
        }
        /// <summary>
        /// Adds a Modify allow rule for IIS_WPG that files and subfolders inherit. If adding it
        /// throws, ds comes back without the rule.
        /// </summary>
        private static DirectorySecurity addASPNet(DirectorySecurity ds)
        {
	        FileSystemRights Rights = FileSystemRights.Modify;
	        try
	        {
		        ds.AddAccessRule(new FileSystemAccessRule("IIS_WPG", Rights, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
	        }
	        catch { }
	        return ds;
        }
        public static void addASPNet(string DirectoryName)
        {
	        // GetAccessControl sits outside the try, so a missing or unreadable directory throws
	        // to the caller; MakeWriteableDir catches this.
	        DirectorySecurity ds = System.IO.Directory.GetAccessControl(DirectoryName);
	        ds = addASPNet(ds);
	        try
	        {
		        System.IO.Directory.SetAccessControl(DirectoryName, ds);
	        }
	        catch { }
        }
        public static DirectoryInfo MakeWriteableDir(string DirectoryName)
        {
	        DirectoryInfo returParam = null;
	        try
	        {
                // Exists also returns false when the check itself fails, so that case takes the
                // create branch too.
                if (!Exists(DirectoryName))
                {
                    DirectorySecurity ds = new DirectorySecurity();
                    try
                    {
                        ds.AddAccessRule(new FileSystemAccessRule(
                        "Administrators",
                        FileSystemRights.FullControl,
                        InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                    }
                    catch { }
                    returParam = CreateDirectory(DirectoryName, addASPNet(ds));
                }
                else
                {
                    addASPNet(DirectoryName);
                    // Built even if the rule was not applied, because addASPNet ignores a failed
                    // SetAccessControl.
                    returParam = new DirectoryInfo(DirectoryName);
                }
	        }
	        catch { }
	        // Null means creation failed or the existing-directory branch threw.
	        return returParam;
        }
    }
}
