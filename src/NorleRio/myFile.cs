/*
 * Wraps System.IO file operations so that exceptions are caught instead of thrown. Writes, deletes
 * and existence checks fail silently, Create returns null, and Move and BackUp return "" on
 * failure. Both Move and BackUp find a free target by appending _1, _2 and so on to the base name.
 */
using System.IO;
using System.Text;

namespace NorleRio
{
    public static class myFile
    {
        /// <summary>
        /// Any write error is swallowed, so the caller cannot tell whether the file was written.
        /// </summary>
        public static void WriteAllText(string file, string data, Encoding enc)
        {
            try
            {
                File.WriteAllText(file, data, enc);
            }
            catch { }
        }

        public static bool Exists(string Filename)
        {
            return (Exists(Filename, false));
        }

        /// <summary>
        /// An exception from File.Exists is reported as false.
        /// </summary>
        public static bool Exists(string Filename, bool showMsg)
        {
            bool ret = false;
            try
            {
                ret = File.Exists(Filename);
            }
            catch
            {
            }
            return ret;
        }

        public static void Delete(string Filename)
        {
            Delete(Filename, false);
        }

        public static void Delete(string Filename, bool showMsg)
        {
            try
            {
                File.Delete(Filename);
            }
            catch
            {
            }
        }

        public static void Move(string fFilename, string tFilename)
        {
            Move(fFilename, tFilename, false, false);
        }

        public static string Move(string fFilename, string tFilename, bool mkUnique)
        {
            return (Move(fFilename, tFilename, mkUnique, false));
        }

        /// <summary>
        /// With mkUnique, a taken target report.txt becomes report_1.txt, then report_2.txt,
        /// keeping its directory and extension. Returns the path actually used, or "" if the delete
        /// or move throws.
        /// </summary>
        public static string Move(string fFilename, string tFilename, bool mkUnique, bool overwrite)
        {
            if (mkUnique)
            {
                int i = 1;
                string FileNoExt = Path.GetFileNameWithoutExtension(tFilename);
                while (Exists(tFilename))
                {
                    tFilename = Path.Combine(Path.GetDirectoryName(tFilename), FileNoExt + "_" + (i++) + Path.GetExtension(tFilename));
                }
            }

            try
            {
                // overwrite deletes an existing target first, because File.Move does not replace
                // an existing destination.
                if (overwrite && File.Exists(tFilename))
                    File.Delete(tFilename);
                File.Move(fFilename, tFilename);
            }
            catch
            {
                tFilename = string.Empty;
            }

            return tFilename;
        }

        /// <summary>
        /// Copies the file to the first free name_N path beside it and returns that path. A missing
        /// source returns the source path unchanged without copying, and an error returns "".
        /// </summary>
        public static string BackUp(string fFilename)
        {
            string tFilename = fFilename;
            try
            {
                if (Exists(tFilename))
                {
                    int i = 1;
                    string FileNoExt = Path.GetFileNameWithoutExtension(tFilename);
                    while (Exists(tFilename))
                    {
                        tFilename = Path.Combine(Path.GetDirectoryName(tFilename), FileNoExt + "_" + (i++) + Path.GetExtension(tFilename));
                    }
                    File.Copy(fFilename, tFilename);
                }
            }
            catch
            {
                tFilename = string.Empty;
            }

            return tFilename;
        }

        /// <summary>
        /// Returns null on failure; the caller owns the returned stream and must dispose it.
        /// </summary>
        public static FileStream Create(string Filename)
        {
            FileStream fs = null;

            try
            {
                fs = File.Create(Filename);
            }
            catch
            {
            }

            return fs;
        }
    }
}
