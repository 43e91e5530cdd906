/*
 * Wraps one Firebird connection with lazy opening, at most one read-committed transaction, a
 * registry of open SqlStmt objects, and schema helpers. dbConnect resolves ConnectionData from a
 * named config entry or a literal string. buildConnStr then appends a user and password taken from
 * the application settings before the connection is opened. Schema queries for tables, columns and
 * indexes go through GetRestrictions, which reads the provider's Restrictions collection once into
 * SchemaGet and reuses it to build restriction arrays. Most failures are caught and stored in
 * LastError, and are also sent to Mess when one is set. Close commits any pending transaction,
 * closes every registered statement and disposes the connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.Common;
using System.Configuration;
using System.Globalization;
using System.Reflection;

using FirebirdSql.Data.FirebirdClient;

using System.Net.Sockets;

namespace NorleRio
{
    /// <summary>
    /// Holds at most one connection (connDb) and one transaction (trans) at a time. Most schema
    /// helpers call dbConnect themselves when Connected() is false.
    /// </summary>
    public class SqlConn
    {
        /// <summary>
        /// May be null until dbConnect succeeds and after Close. SetupRestrictions and GetOwner use
        /// it without connecting first, so they need an open connection.
        /// </summary>
        public FbConnection dbConnection { get { return connDb; } }

        // Global variables

        public const string USER_PASS_APP_KEY = "myExtraSettings";
        /// <summary>
        /// Names the setting whose value becomes the user id in buildConnStr. USER_PASS_APP_KEY
        /// above names a ';'-separated template whose first two key names are reused there.
        /// </summary>
        public const string USER_APP_KEY = "Cypher";
        /// <summary>
        /// Names the setting that is passed through myEncoder.Decrypt to give the password in
        /// buildConnStr.
        /// </summary>
        public const string PASS_APP_KEY = "CypherData";

        private FbConnection connDb = null;     // Database connection
        private FbTransaction trans = null;     //  Transaction
        /// <summary>
        /// Once set, dbConnect with an empty argument reuses it instead of looking ConfigStr up
        /// again, and getConnKey parses it.
        /// </summary>
        public string ConnectionData = string.Empty;
        public int defTimeOut = 120;
        /// <summary>
        /// When null, errors are recorded only in LastError.
        /// </summary>
        public MessLog Mess = null;             // Message log to use
        public int maxErrMess = -1;             // maximum messages per error

        /// <summary>
        /// Overwritten by each caught failure and not cleared by the code shown on success.
        /// </summary>
        public string LastError = string.Empty;         // Last error message

        /// <summary>
        /// Either the name of a connection-string entry in the config or, when no entry matches, a
        /// literal connection string (see dbConnect).
        /// </summary>
        public string ConfigStr = string.Empty;         // Configuration string

        /// <summary>
        /// Slots emptied by RemoveStmt hold null and are reused by AddStmt, so any loop over this
        /// list must skip nulls.
        /// </summary>
        private List<SqlStmt> stmts = new List<SqlStmt>();  // keep track of active query statements

        /// <summary>
        /// Only stores the text as ConfigStr; nothing is opened until dbConnect.
        /// </summary>
        public SqlConn(string connStr)
        {
            ConfigStr = connStr;
        }

        public SqlConn()
        {
        }

        /// <summary>
        /// Adopts an existing connection while ConnectionData stays empty, so getConnKey returns
        /// empty; Close will dispose this connection.
        /// </summary>
        public SqlConn(FbConnection cDb)
        {
            connDb = cDb;
        }

        /// <summary>
        /// Any open transaction is committed first, so there is never more than one. Without a
        /// connection this only commits the previous one. On failure trans stays null and
        /// InTransaction returns false.
        /// </summary>
        public void StartTransaction()      // Start transaction
        {
            EndTransaction();
            if (connDb != null)
            {
                try
                {
                    trans = connDb.BeginTransaction(IsolationLevel.ReadCommitted );
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                    if (Mess != null) Mess.Flush("StartTransaction: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Commits rather than rolls back; a rollback is tried only when Commit throws. trans is
        /// reset to null in both cases so a later StartTransaction starts clean.
        /// </summary>
        public void EndTransaction()        // End transaction
        {
            if (trans != null)
            {
                try 
                {
                    trans.Commit();
                    trans.Dispose();
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                    if (Mess != null) Mess.Flush("EndTransaction: " + ex.Message);
                    // Rollback errors are ignored because the commit error is already in
                    // LastError.
                    try { trans.Rollback(); }
                    catch { }
                    trans.Dispose();
                }
                trans = null;
            }
        }

        public bool InTransaction()
        {
            return trans != null;
        }

        public FbTransaction GetTransaction()
        {
            return trans;
        }

        /// <summary>
        /// Fills the first null slot left by RemoveStmt before growing the list, so repeated
        /// open/close cycles keep the list short.
        /// </summary>
        public void AddStmt(SqlStmt stmt)
        {
            bool added = false;
            for (int ix = 0; ix < stmts.Count; ix++)
                if (stmts[ix] == null)
                {
                    stmts[ix] = stmt;
                    added = true;
                    break;
                }
            if (!added) stmts.Add(stmt);
        }

        /// <summary>
        /// Nulls the first slot holding stmt instead of removing it, so the positions of the other
        /// entries do not shift. Nothing happens if stmt is not registered.
        /// </summary>
        public void RemoveStmt(SqlStmt stmt)
        {
            for (int ix = 0; ix < stmts.Count; ix++)
                if (stmts[ix] == stmt)
                {
                    stmts[ix] = null;
                    break;
                }
        }

        // Settings munge

        public static Dictionary<string,string> LoadSettings()
        {
            return LoadSettings(string.Empty);
        }

        /// <summary>
        /// Copies the settings of the first ClientSettingsSection under applicationSettings whose
        /// name ends with ".Settings" (case-insensitive). Each setting name maps to the inner XML
        /// of its value, so markup-escaped characters stay escaped. An empty file name means the
        /// config of the executing assembly; a missing section group gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> LoadSettings(string cfgFileName)
        {
            Dictionary<string, string> myExtendedSettings;
            myExtendedSettings = new Dictionary<string, string>();
            Configuration config;
            if (cfgFileName != string.Empty)
            {
                config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = cfgFileName }, ConfigurationUserLevel.None);
            }
            else
                config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            
            ConfigurationSectionGroup settingGroups = config.GetSectionGroup("applicationSettings");
            if (settingGroups == null) return myExtendedSettings;

            foreach (ConfigurationSection settingGroup in settingGroups.Sections)
            {
                ClientSettingsSection settingSection = settingGroup as ClientSettingsSection;
                if (settingSection == null)
                    continue;

                if (settingGroup .SectionInformation .Name .EndsWith (".Settings", true, CultureInfo.CurrentCulture))
                {
                    foreach (SettingElement element in settingSection.Settings)
                        myExtendedSettings.Add (element.Name ,element .Value .ValueXml .InnerXml);
                    // Only the first matching section is read, even if several end with
                    // ".Settings".
                    break;
                }
            }

            return myExtendedSettings;
        }

        /// <summary>
        /// Appends credentials only when myExtraSettings, Cypher and CypherData all exist and the
        /// template has at least two ';'-separated parts. Otherwise it returns the trimmed input
        /// unchanged. It always reads the executing assembly's settings, not a mapped file.
        /// </summary>
        public static string buildConnStr(string cString)
        {
            string cstr = cString.Trim ();
            Dictionary<string,string> mySettings = LoadSettings ();

            if (mySettings.Count > 0)
            {
                if (mySettings.ContainsKey (USER_PASS_APP_KEY ))
                {
                    string userStr = mySettings[USER_PASS_APP_KEY];
                    string[] nvStr = userStr.Split(';');
                    if (nvStr.Length > 1)
                    {
                        if (mySettings.ContainsKey(USER_APP_KEY) && mySettings.ContainsKey(PASS_APP_KEY))
                        {                        
                            string nIdStr = string.Empty;
                            string[] nvPair = nvStr[0].Split('=');                                                        
                            if (nvPair.Length > 0)
                            {
                                // Only the key names before '=' in the template's first two parts
                                // are kept, and its values are ignored. Example: template "User
                                // ID=x;Password=y", Cypher "u1" and cString "Database=a.fdb" give
                                // "Database=a.fdb;User ID=u1;Password=" followed by the decrypted
                                // CypherData.
                                nIdStr = nvPair[0] + "=" + mySettings[USER_APP_KEY];
                                nvPair = nvStr[1].Split('=');
                                nIdStr += ";" + nvPair[0] + "=" + myEncoder.Decrypt( mySettings[PASS_APP_KEY]);
                            }                        
                            // Adds a separator so the appended pairs are not glued to the last
                            // existing value.
                            if (!cstr.EndsWith(";")) cstr += ";";
                            cstr += nIdStr;              
                        }
                    }
                }
            }

            return cstr;
        }

        public bool dbConnect(string configString)
        {
            // summary>  
            // Connect to the database
            // Returns: True on success and logs messages/errors
            // </summary> 

            if (connDb == null)
            {
                try
                {
                    // A non-empty configString is looked up as a connection-string name. An empty
                    // one reuses ConnectionData or looks up ConfigStr. If no entry is found and
                    // the text contains "data source=" or "database=" in any case, the text itself
                    // is used.
                    if (configString == string.Empty)
                    {
                        if (ConnectionData == string.Empty) ConnectionData = GetConnectionString(ConfigStr);
                    }
                    else
                    {
                        ConnectionData = GetConnectionString(configString);
                    }

                    string literal = configString == string.Empty ? ConfigStr : configString;
                    if (ConnectionData == string.Empty)
                        if (literal.ToLower().Contains("data source=") || literal.ToLower().Contains("database="))
                            ConnectionData = literal;

                    // Credentials from the settings are appended before opening, so ConnectionData
                    // contains them afterwards.
                    ConnectionData = buildConnStr(ConnectionData);
                    // If Open throws, connDb stays assigned though not open, so the next call
                    // takes the else branch and only retries Open.
                    connDb = new FbConnection(ConnectionData);
                    connDb.Open();
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                    if (Mess != null) Mess.Flush("dbConnect: " + ex.Message);
                }
            }
            else
            {
                try
                {
                    // Only a Closed connection is reopened; any other non-Open state is left alone
                    // and the method returns false.
                    if (connDb.State == ConnectionState.Closed) connDb.Open();
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                    if (Mess != null) Mess.Flush("dbConnect: " + ex.Message);
                }
            }
            // Success is judged by the connection state, not by the absence of an exception.
            bool result = false;
            if (connDb != null)
                result = (connDb.State == ConnectionState.Open);
            return result;
        }

        public bool dbConnect()
        {
            return dbConnect(string.Empty);
        }

        public bool Connected()
        {
            // summary>  
            // Check to see if we are connected to database
            // Returns: True if connected
            // </summary> 

            if (connDb != null)
                return (connDb.State == ConnectionState.Open);
            else return false;
        }

        /// <summary>
        /// A pending transaction is committed, not rolled back, before statements and the
        /// connection are closed. Afterwards dbConnect can open a fresh connection from
        /// ConnectionData.
        /// </summary>
        public void Close()
        {
            // Close all the active queries and free resources
            EndTransaction();
            foreach (SqlStmt stmt in stmts)
                if (stmt != null) stmt.Close (false);
            // Clearing also drops the null slots, so the registry starts empty.
            stmts.Clear();

            if (connDb != null)
            {
                connDb.Close();             // Close connection to Database
                connDb.Dispose();
                connDb = null;
            }
        }

        /// <summary>
        /// Drops everything up to the first dot and all square brackets, e.g. "dbo.[Orders]"
        /// becomes "Orders". A name that starts with a dot keeps it, because only positions above
        /// zero count.
        /// </summary>
        public string FixUpTable(string tableName)
        {
            string fTable = tableName;
            int i = fTable.IndexOf(".");
            if (i > 0)
                fTable = fTable.Substring(i+1);
            fTable = fTable.Replace("[", "").Replace ("]", "");
            return fTable;
        }

        /// <summary>
        /// One cached metadata collection holding its lower-case name and a positional restriction
        /// list. In that list, earlier slots are null and the slot a caller fills holds the
        /// restriction name.
        /// </summary>
        private class schemaLayout
        {
           public string schemaName;
            public ArrayList Restrictions;
        }
        /// <summary>
        /// Filled on first use by GetRestrictions and rebuilt only when SetupRestrictions is called
        /// again.
        /// </summary>
        private List<schemaLayout> SchemaGet = new List<schemaLayout>(); 

        /// <summary>
        /// Matches names case-insensitively, so "Tables" finds the stored "tables".
        /// </summary>
        private static Predicate <schemaLayout> ByName(string name)
        {
            return delegate(schemaLayout sl)
            {
                return string.Compare(sl.schemaName, name, true) == 0;
            };
        }

        /// <summary>
        /// Reads the provider's Restrictions metadata. For tables and views it keeps an owner-like
        /// restriction, and for column and index collections a table-name restriction. Each kept
        /// name is placed after RestrictionNumber - 1 padding nulls.
        /// </summary>
        public void SetupRestrictions()
        {
            SchemaGet.Clear();
            DataTable rsts = dbConnection.GetSchema("Restrictions");
            if (rsts != null)
            {
                List<string> namesr = new List<string>(fRestrictionNames);
                List<string> names = new List<string>(fCollectionNames);
                List<string> namesrd = new List<string>(fDetailRestrictionNames);
                List<string> namesd = new List<string>(fDetailCollectionNames);
                List<string> fnames, frnames;
                foreach (DataRow dr in rsts.Rows)
                {
                    // Lowered because the lookup lists at the end of the class are all lower case.
                    string rname = dr.fetch("CollectionName").ToLower();
                    // Runs two passes: first the table/view lists, then the column/index lists,
                    // each with its own accepted restriction names.
                    for (int i = 0; i < 2; i++)
                    {
                        if (i == 0)    // first run through main tables and views
                        {
                            fnames = names;
                            frnames = namesr;
                        }
                        else            // now run through detailed info
                        {
                            fnames = namesd;
                            frnames = namesrd;
                        }
                        if (fnames.Contains(rname))
                        {
                            string rest = dr.fetch("RestrictionName").ToLower();
                            if (frnames.Contains(rest))
                            {
                                int tix = SchemaGet.FindIndex(ByName(rname));
                                if (tix < 0)
                                {
                                    schemaLayout sl = new schemaLayout();
                                    sl.schemaName = rname;
                                    sl.Restrictions = new ArrayList();
                                    SchemaGet.Add(sl);
                                    tix = SchemaGet.FindIndex(ByName(rname));
                                }
                                // Example: the first accepted entry for "columns" with
                                // RestrictionNumber 3 and name "table_name" gives [null, null,
                                // "table_name"]. The padding count is added to the list's current
                                // length.
                                int rnum = dr.ifetch("RestrictionNumber");
                                rnum--;
                                for (int rloop = 0; rloop < rnum; rloop++)
                                    SchemaGet[tix].Restrictions.Add(null);
                                SchemaGet[tix].Restrictions.Add(rest);
                            }
                            // A collection name found in the first pass is not checked against the
                            // second list.
                            break;
                        }
                    }
                }
                rsts = null;
            }
        }

        /// <summary>
        /// Overload for callers that do not need the name of the replaced restriction.
        /// </summary>
        private string[] GetRestrictions(ref string sname, string rest)
        {
            string rname = string.Empty;
            return GetRestrictions(ref sname, rest, ref rname);
        }

        /// <summary>
        /// Returns a copy of the cached list for sname with its last slot replaced by rest, and
        /// sets rname to the name that slot held. Example: ("Tables", "ADMIN") with cached [null,
        /// "owner"] gives [null, "ADMIN"] and rname "owner". An unknown collection gives an empty
        /// array and an empty rname.
        /// </summary>
        private string[] GetRestrictions(ref string sname, string rest, ref string rname)
        {
            if (SchemaGet.Count == 0) SetupRestrictions();
            string[] result = new string[0];
            rname = string.Empty;
            int ix = SchemaGet.FindIndex(ByName(sname));
            if (ix < 0)
                if (sname == "IndexColumns")
                {
                    // IndexColumns falls back to Indexes, and because sname is passed by ref, the
                    // caller then queries the Indexes collection instead.
                    sname = "Indexes";
                    ix = SchemaGet.FindIndex(ByName(sname));
                }
            if (ix >= 0)
            {
                // Copied so the cached list keeps its restriction names for later calls.
                ArrayList newRest = new ArrayList(SchemaGet[ix].Restrictions);
                if (newRest.Count > 0)
                {
                    rname = newRest[newRest.Count - 1].ToString(); 
                    newRest[newRest.Count-1] = rest;
                    result = (string[])newRest.ToArray(typeof(string));
                }
            }
            return result;
        }

        public string[] GetTableNames()
        {
            return GetTableNames(false, string.Empty, false);
        }
        public string[] GetTableNames(bool view)
        {
            return GetTableNames(view, string.Empty, false);
        }
        public string[] GetTableNames(string owner)
        {
            return GetTableNames(false, owner, false);
        }
        public string[] GetTableNames(bool view, string owner)
        {
            return GetTableNames(view, owner, false);
        }

        /// <summary>
        /// Compares case-insensitively against base table names without an owner prefix; views are
        /// excluded.
        /// </summary>
        public bool tableExists(string tableName)
        {
            return GetTableNames(false, string.Empty, false).Contains(tableName, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// owner fills the last restriction slot of Tables/Views. When the provider has no such
        /// restriction, or all is true, every row is fetched. With all, each name is prefixed by
        /// the row's column named rname plus a dot, e.g. "ADMIN.CUSTOMER".
        /// </summary>
        public string[] GetTableNames(bool view, string owner, bool all)
        {
            // Summary:  
            // Get list of tables/views 
            // Returns: array of table/view names
            // </summary>  

            List <string> tableNames = new List<string> ();
            try {
                if (!Connected ()) dbConnect ();
                DataTable tables = null;
                
                string schemN = view ? "Views" : "Tables";
                string rname = string.Empty ;
                string[] collRestrictions = GetRestrictions (ref schemN, owner, ref rname );
                if (all || collRestrictions .Length == 0)
                    tables = dbConnection.GetSchema (schemN);
                else
                {
                    tables = dbConnection.GetSchema(schemN, collRestrictions);
                    // A restricted query that returns nothing is repeated without restrictions, so
                    // an unmatched owner yields every table rather than none.
                    if (tables.Rows.Count == 0)
                        tables = dbConnection.GetSchema(schemN);
                }

                string tname;
                foreach (DataRow row in tables.Rows)
                {
                    if (all)
                    {
                        tname = row.sfetch(rname);
                        if (tname.Length > 0) tname += ".";
                    }
                    else tname = string.Empty ;
                    bool isTable = true;
                    // For table lists, rows whose TABLE_TYPE is "view" in any case are skipped;
                    // for view lists every row is kept.
                    if (!view)
                        isTable = row.sfetch("TABLE_TYPE").ToLower() != "view"; // set to avoid views
                    if (isTable)
                        tableNames.Add(tname + row.sfetch("TABLE_NAME"));
                }
                tables = null;
            }
            catch (Exception ex)
            {
                // Errors go only to LastError, not to Mess, and the names gathered so far are
                // still returned.
                LastError = ex.Message;
            }
            return tableNames.ToArray ();
        }

  
        /// <summary>
        /// Queries Tables with the table name in the third restriction slot and returns the second
        /// column of the first row. It returns empty when there is no row or that value is DBNull.
        /// It needs an open connection and does not catch exceptions.
        /// </summary>
        public string GetOwner(string tableName)
        {
            string Owner = string.Empty;
            string[] collRestrictions = new string[]{null,null,tableName};            
            DataTable t = dbConnection.GetSchema ("Tables",collRestrictions);
            if (t.Rows.Count > 0)
                if (!Convert.IsDBNull(t.Rows[0][1])) 
                    Owner = myConvert.ToString(t.Rows[0][1]);
            return Owner;
        }

        public DataTable GetSchema(string tableName)
        {
            return GetSchema(tableName, false);
        }

        public string[][] GetSchemasa(string tableName)              // Get the array of schema for a given table
        {
            return myConvert.DataTableToStringArray(GetSchema(tableName, false));
        }

        /// <summary>
        /// index selects index-column rows instead of column rows before
        /// myConvert.DataTableToStringArray converts them.
        /// </summary>
        public string[][] GetSchemasa(string tableName, bool index)
        {
            return myConvert.DataTableToStringArray(GetSchema(tableName, index));
        }
         

        /// <summary>
        /// Consumes nFields by removing each requested field (lower-cased) from it, stopping at the
        /// first field not found. Returns 1 when every field matched and nothing remains, 2 when
        /// only "id" remains, else 0. Example: columns [id, code] with fields ["Code"] give 2, and
        /// with ["code", "id"] give 1. An empty column list gives 0.
        /// </summary>
        private int checkFields(List<string> nFields, string[] fields)
        {
            int result = 0;
            if (nFields.Count > 0)
            {
                bool laststopped = true;
                foreach (string f in fields)
                    if (nFields.Contains(f.ToLower()))
                        nFields.Remove(f.ToLower());
                    else
                    {
                        laststopped = false;
                        break;
                    }
                if (laststopped)
                    if (nFields.Count == 0) result = 1;
                    else if (nFields.Count == 1 && nFields[0] == "id")
                        result = 2;
            }
            return result;
        }

        public string checkIndex(string tableName, string[] fields)
        {
            int idinc;
            return checkIndex(tableName, fields, out idinc);
        }

        /// <summary>
        /// Rows arrive grouped by index name when GetSchema could sort them, and each name change
        /// tests the columns gathered for the previous index. A perfect match (1) stops the scan at
        /// once. A match that differs only by an extra "id" column (2) is remembered, and idInc
        /// tells which kind was found. The returned name is lower case, or empty if none matched.
        /// </summary>
        public string checkIndex(string tableName, string[] fields, out int idInc)
        {
            // check if in this table we have an index (or primary key) that
            // is the same as these field list => returns index name
            idInc = 0;
            string result = string.Empty;
            if (fields.Length > 0)
            {
                // When the first row's name differs from this placeholder, the group test runs on
                // the still empty list, which checkFields scores 0.
                string lastindex = "-=-=-";
                int tstatus = 0;
                List<string> nFields = new List<string>();
                DataTable indexes = GetSchema(tableName, true);
                foreach (DataRow dr in indexes.Rows)
                {
                    string indexname = dr["index_name"].ToString().ToLower();
                    if (indexname != lastindex)
                    {
                        tstatus = checkFields(nFields, fields);
                        nFields.Clear();
                        if (tstatus > 0)
                        {
                            idInc = tstatus;
                            // Inside the loop, each later match overwrites an earlier one.
                            result = lastindex;
                            if (tstatus == 1) // perfect
                            {
                                break;
                            }
                        }
                        lastindex = indexname;
                    }
                    string fieldName = dr["column_name"].ToString().ToLower();
                    nFields.Add(fieldName);
                }
                // The last index never sees a name change, so it is tested here unless a perfect
                // match already ended the loop. A partial match here replaces the result only if
                // nothing was found before.
                if (idInc != 1)
                {
                    tstatus = checkFields(nFields, fields);
                    if (tstatus > 0)
                    {
                        idInc = tstatus;
                        if (tstatus == 1 || result == string.Empty) 
                            result = lastindex;
                    }
                }
            }
            return result;
        }

        private string GetUser()
        {
           // Candidates are matched in the order of the connection string's own keys, not in the
           // order of this array.
           string[] possibles = new string[3]{"user id","uid","user"};             // Firebird uses "User ID"
           return getConnKey(possibles);
        }

        public string getConnKey(string key)
        {
            return getConnKey(new string[]{key});
        }

        /// <summary>
        /// Parses ConnectionData and returns the value of the first key in it that equals any of
        /// keys, ignoring case. It returns empty when nothing matches or ConnectionData is empty.
        /// </summary>
        public string getConnKey(string[] keys)
        {
            DbConnectionStringBuilder connInfo = new DbConnectionStringBuilder ();
            connInfo.ConnectionString = ConnectionData;
            foreach (string cKey in connInfo .Keys )
            {
                foreach (string key in keys)
                    if (cKey.ToLower() == key.ToLower())
                        return (string)connInfo[cKey];
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty table on error, or when the provider offers no usable restriction for
        /// Columns/IndexColumns/Indexes. Unlike GetTableNames, there is no unrestricted fallback
        /// here.
        /// </summary>
        public DataTable GetSchema(string tableName, bool index)
        {
            // Summary:  
            // Get the schema of a given table
            // Returns: datatable of columns
            // </summary>  
            DataTable schema = new DataTable();             
            try 
            {
                if (!Connected()) dbConnect();
                tableName = FixUpTable(tableName); 
                string schemN = index ? "IndexColumns" : "Columns";
                string[] collRestrictions = GetRestrictions(ref schemN, tableName);

                if (collRestrictions .Length > 0)
                    schema = dbConnection.GetSchema(schemN , collRestrictions);

                // When the index query by table name alone finds nothing, the table's owner goes
                // into the slot before the table name and Indexes is queried again.
                if (index && schema.Rows.Count == 0)
                {
                    if (collRestrictions .Length > 1)
                    {
                        string owner = GetOwner(tableName);
                        if (owner.Length > 0)
                        {
                            collRestrictions[collRestrictions.Length-2] = owner;
                            schema = dbConnection.GetSchema("Indexes", collRestrictions);    
                        }
                    }
                }

                // Sorting puts the rows of each index together in column order, which checkIndex
                // relies on. A sort failure is ignored and the rows stay in provider order.
                try
                {
                    if (schema.Columns.Contains("ORDINAL_POSITION"))
                    {
                        if (index)
                            schema.DefaultView.Sort = "INDEX_NAME,ORDINAL_POSITION";
                        else
                            schema.DefaultView.Sort = "ORDINAL_POSITION";
                        schema = schema.DefaultView.ToTable();
                    }
                }
                catch { } 



            }
            catch (Exception ex) 
            {
                LastError = ex.Message;
                if (Mess != null) Mess.Flush ("FieldList: " + ex.Message);
                // Errors yield a fresh empty table rather than a partly filled one.
                schema = new DataTable ();
            }
            return schema;
        }

        /// <summary>
        /// Maps lower-case column names to lower-case COLUMN_DATA_TYPE. A missing column or a
        /// duplicate name silently ends the loop with the entries added so far.
        /// </summary>
        public Dictionary<string, string> TableLayout(string Table)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            DataTable schema = GetSchema(Table, false);
            try
            {
                foreach (DataRow row in schema.Rows)
                    result.Add(row["COLUMN_NAME"].ToString().ToLower(), row["COLUMN_DATA_TYPE"].ToString().ToLower());
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Returns lower-case column names, in ordinal order when the provider supplies
        /// ORDINAL_POSITION, or an empty array on any schema error.
        /// </summary>
        public string[] FieldList(string Table)
        {
            // Summary:  
            // Get list of fields for a given table
            // Returns:  Array of fieldnames in table
            // </summary>  
            List<string> fieldNames = new List<string>();
            DataTable schema = GetSchema(Table, false);
            try
            {
                foreach (DataRow row in schema.Rows)
                {
                    fieldNames.Add(row["COLUMN_NAME"].ToString().ToLower());
                }
            }
            catch { }
            return fieldNames.ToArray ();
        }

        /// <summary>
        /// Compares names case-insensitively; returns false also when the table is unknown or the
        /// schema query failed.
        /// </summary>
        public bool FieldExist(string Table, string Field)
        {
            // Summary:  
            // Return true if a field exists in a table
            // Returns:  boolean value
            // </summary>  
            bool result = false;
            DataTable schema = GetSchema(Table, false);
            foreach (DataRow row in schema.Rows)
            {
                if (row.sfetch("COLUMN_NAME").ToLower() == Field.ToLower())
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        private string GetConnectionString()
        {
            return GetConnectionString(string.Empty);
        }

        /// <summary>
        /// An empty name means "connectionString". Looks the name up exactly in the application's
        /// connection strings, then as a case-sensitive substring of entry names in the exe config,
        /// then in ConfigurationManager.ConnectionStrings, swallowing lookup errors. Returns empty
        /// when nothing matches, which dbConnect treats as a cue to try the text as a literal.
        /// </summary>
        private string GetConnectionString(string ConnectName)
        {
            if (ConnectName == string.Empty) ConnectName = "connectionString";

            ConnectionStringSettings cs;
            cs = ConfigurationManager.ConnectionStrings[ConnectName];
            if (cs == null)
            {
                Configuration config;
                try
                {
                    config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    for (int i = 0; i < config.ConnectionStrings.ConnectionStrings.Count; i++)
                        if (config.ConnectionStrings.ConnectionStrings[i].Name.Contains(ConnectName))
                        {
                            cs = config.ConnectionStrings.ConnectionStrings[i];
                            break;
                        }
                }
                catch { }
                if (cs == null)
                {
                    try
                    {
                        for (int i = 0; i < ConfigurationManager.ConnectionStrings.Count; i++)
                            if (ConfigurationManager.ConnectionStrings[i].Name.Contains(ConnectName))
                            {
                                cs = ConfigurationManager.ConnectionStrings[i];
                                break;
                            }
                    }
                    catch { }
                }
            }

            if (cs != null)
                return cs.ConnectionString;
            else
                return string.Empty;
        }

        /// <summary>
        /// All four lists are lower case because SetupRestrictions lowers the provider names before
        /// comparing.
        /// </summary>
        private static string[] fCollectionNames = new string[] { "tables", "views" };
        /// <summary>
        /// Accepted restriction names for Tables and Views, which mark the slot GetTableNames fills
        /// with owner.
        /// </summary>
        private static string[] fRestrictionNames = new string[] { "owner", "table_schema", "table_schem", "databasename" };
        private static string[] fDetailCollectionNames = new string[] { "columns", "indexcolumns","indexes" };
        /// <summary>
        /// Accepted restriction names for the detail collections, which mark the slot GetSchema
        /// fills with the table name.
        /// </summary>
        private static string[] fDetailRestrictionNames = new string[] { "table", "tablename", "table_name" };
    }
}
