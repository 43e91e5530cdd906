/*
 * Wraps one SqlConnection, an optional ReadCommitted transaction, and a registry of the SqlStmt
 * objects that share it, so Close can shut them all down. Connection strings are resolved from a
 * connectionStrings entry, by exact and then partial name. If no entry matches, the literal text
 * is used when it looks like a connection string. buildConnStr then appends user and password
 * built from applicationSettings. Schema helpers read the provider's "Restrictions" collection
 * once to learn which restriction slot holds the owner or table name, then build restriction
 * arrays for GetSchema to list tables, columns and indexes. Most failures are caught into
 * LastError, so callers check return values and LastError rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;

namespace NorleRio
{
    public class SqlConn
    {
        /// <summary>
        /// Null until dbConnect creates it or the SqlConnection constructor supplies it; Close
        /// disposes it and sets it back to null.
        /// </summary>
        private SqlConnection connDb;
        /// <summary>
        /// Non-null only between StartTransaction and EndTransaction; SqlStmt attaches it to each
        /// command it runs while set.
        /// </summary>
        private SqlTransaction trans;
        /// <summary>
        /// The resolved connection string actually used. Once non-empty, dbConnect with an empty
        /// argument reuses it instead of resolving ConfigStr again.
        /// </summary>
        public string ConnectionData = string.Empty;

        /// <summary>
        /// applicationSettings key whose value holds at least two ';'-separated "name=..." pairs.
        /// Only the names before '=' are used, as the user and password keywords.
        /// </summary>
        public const string USER_PASS_APP_KEY = "myExtraSettings";
        public const string USER_APP_KEY = "Cypher";
        public const string PASS_APP_KEY = "CypherData";
        /// <summary>
        /// Seconds, copied by SqlStmt into CommandTimeout before every execute.
        /// </summary>
        public int defTimeOut = 120;
        public int maxErrMess = -1; // -1 shows no limit

        public string LastError = string.Empty;

        public string ConfigStr = string.Empty;
        /// <summary>
        /// May hold null slots left by RemoveStmt; AddStmt fills those before growing the list.
        /// </summary>
        private List<SqlStmt> stmts = new List<SqlStmt>();

        /// <summary>
        /// One schema collection name and its restriction list, where list index =
        /// RestrictionNumber - 1 and earlier positions are null padding.
        /// </summary>
        private class schemaLayout
        {
            public String schemaName;
            public System.Collections.ArrayList Restrictions;
        }
        /// <summary>
        /// Filled lazily on the first GetRestrictions call; SetupRestrictions clears and rebuilds
        /// it.
        /// </summary>
        private List<schemaLayout> SchemaGet = new List<schemaLayout>();

        /// <summary>
        /// connStr may be a connectionStrings entry name, part of one, or a literal connection
        /// string; it is resolved only when dbConnect runs.
        /// </summary>
        public SqlConn(string connStr)
        {
            ConfigStr = connStr;
        }
        /// <summary>
        /// With ConfigStr empty, dbConnect looks up the entry named "connectionString".
        /// </summary>
        public SqlConn()
        {
        }
        public SqlConnection dbConnection
        {
            get
            {
                return connDb;
            }
        }

        /// <summary>
        /// Any open transaction is committed first, so transactions never nest. Nothing happens
        /// without a connection object, and a failure (for example on a closed connection) leaves
        /// trans null with the message in LastError.
        /// </summary>
        public void StartTransaction()
        {
            EndTransaction();
            if (connDb != null)
            {
                try
                {
                    trans = connDb.BeginTransaction(IsolationLevel.ReadCommitted);
                }
                catch (Exception err)
                {
                    LastError = err.Message;
                }
            }
        }

        /// <summary>
        /// Commits; if Commit throws, a rollback is attempted with its own errors ignored. trans is
        /// cleared either way, so InTransaction is false afterwards.
        /// </summary>
        public void EndTransaction()
        {
            if (trans != null)
            {
                try
                {
                    trans.Commit();
                    trans.Dispose();
                }
                catch (Exception err)
                {
                    LastError = err.Message;
                    try
                    {
                        trans.Rollback();
                    }
                    catch
                    {
                    }
                    trans.Dispose();
                }
                trans = null;
            }
        }

        public bool InTransaction()
        {
            return trans != null;
        }

        public SqlTransaction GetTransaction()
        {
            return trans;
        }

        /// <summary>
        /// Reuses the first null slot so the list does not grow as statements come and go.
        /// </summary>
        public void AddStmt(SqlStmt stmt)
        {
            bool fnd = false;
            for (int i=0; i<stmts.Count; i++)
            {
                if (stmts[i] == null)
                {
                    stmts[i] = stmt;
                    fnd = true;
                    break;
                }
            }
            if (!fnd)
                stmts.Add(stmt);
        }

        /// <summary>
        /// Matches by reference and nulls the slot instead of removing it; AddStmt reuses such
        /// slots and Close skips them.
        /// </summary>
        public void RemoveStmt(SqlStmt stmt)
        {
            for (int i = 0; i < stmts.Count; i++)
            {
                if (stmts[i] == stmt)
                {
                    stmts[i] = null;
                    return;
                }
            }
        }

        public static Dictionary<string, string> LoadSettings()
        {
            return LoadSettings( string.Empty );
        }

        /// <summary>
        /// Opens the given config file, or the executing assembly's own config when the name is
        /// empty. From the applicationSettings group it reads only the first ClientSettingsSection
        /// whose name ends in ".Settings" (case-insensitive). It returns an empty dictionary when
        /// the group is missing. A repeated setting name makes Dictionary.Add throw.
        /// </summary>
        public static Dictionary<string, string> LoadSettings(string cfgFileName)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

           Configuration config;
           if (cfgFileName != string.Empty)
           {
               // https://www.simple-talk.com/dotnet/.net-framework/reading-and-writing-configuration-files-in-unfamiliar-places/
               // https://stackoverflow.com/questions/3011315/how-to-open-another-applications-configuration-file-using-system-configuration-c
               ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
               fileMap.ExeConfigFilename = cfgFileName;
               config = ConfigurationManager.OpenMappedExeConfiguration(fileMap /*ExeConfigurationFileMap*/, ConfigurationUserLevel.None /*ConfigurationUserLevel Enumeration Value*/);
           } else
               config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

            // Open the application configuration file and retrieve 
            // the applicationSettings section group.
            ConfigurationSectionGroup settingGroup = config.GetSectionGroup("applicationSettings");

            // Get the collections of attribute names and values.
            if (settingGroup != null)
            {
                foreach (ConfigurationSection sect in settingGroup.Sections)
                {
                    if (sect is ClientSettingsSection && sect.SectionInformation.Name.EndsWith(".Settings", true, System.Globalization.CultureInfo.CurrentCulture))
                    {
                       foreach ( SettingElement key in (( ClientSettingsSection)sect).Settings)
                       {
                         // InnerXml returns the value as raw XML text, so characters stored
                         // escaped, such as &amp;, stay escaped.
                         result.Add(key.Name, key.Value.ValueXml.InnerXml);
                       }
                       break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Example: input "Data Source=s;Database=d" with myExtraSettings "User ID=x;Password=y"
        /// and Cypher "sa" gives "Data Source=s;Database=d;User ID=sa;Password=" plus
        /// myEncoder.Decrypt(CypherData). If myExtraSettings has fewer than two pairs, or Cypher or
        /// CypherData is missing, only the trimmed input is returned. The settings are reloaded on
        /// every call.
        /// </summary>
        public static string buildConnStr(string cString)
        {
            string Result = cString.Trim();
            Dictionary<string, string> settings = LoadSettings();
            if (settings.Count > 0 && settings.ContainsKey(SqlConn.USER_PASS_APP_KEY))
            {
                String[] upAppKeys = settings[SqlConn.USER_PASS_APP_KEY].Split(new char[] { ';' });
                if (upAppKeys.Length > 1 && settings.ContainsKey(SqlConn.USER_APP_KEY) && settings.ContainsKey(SqlConn.PASS_APP_KEY))
                {
                    String upConn = string.Empty;
                    String[] pair = upAppKeys[0].Split(new char[] { '=' });
                    if (pair.Length > 0)
                    {
                       upConn = pair[0] + "=" + settings[SqlConn.USER_APP_KEY];
                       pair = upAppKeys[1].Split(new char[] { '=' });
                       upConn += ";" + pair[0] + "=" + myEncoder.Decrypt(settings[SqlConn.PASS_APP_KEY]);
                    }
                    // Adds the separator so the appended pairs don't run into the last existing
                    // value.
                    if (!Result.EndsWith(";"))
                    {
                       Result += ";";
                    }
                    Result += upConn;
                }
            }
            return Result;
        }

        /// <summary>
        /// When no connection exists, a non-empty argument is resolved and overwrites
        /// ConnectionData. An empty argument reuses ConnectionData, or resolves ConfigStr if
        /// ConnectionData is empty. An existing connection is only reopened when not open. Returns
        /// true only when the connection ends up open; errors go to LastError.
        /// </summary>
        public bool dbConnect(string configString)
        {
            if (connDb == null)
            {
                try
                {
                    if (configString == string.Empty)
                    {
                        if (ConnectionData == string.Empty)
                            ConnectionData = GetConnectionString(ConfigStr);
                    }
                    else
                        ConnectionData = GetConnectionString(configString);
                    // Fallback when no config entry matched: the literal itself is used if it
                    // contains "data source=" or "database=" (case-insensitive).
                    string literal = configString == string.Empty ? ConfigStr : configString;
                    if (ConnectionData == string.Empty)
                    {
                       if ( literal.ToLower().Contains("data source=") || literal.ToLower().Contains("database=") )
                         ConnectionData = literal;
                    }
                    // The string with appended credentials is stored back into ConnectionData
                    // before the connection is created.
                    ConnectionData = buildConnStr(ConnectionData);
                    connDb = new System.Data.SqlClient.SqlConnection(ConnectionData);
                    connDb.Open();
                }
                catch (Exception err)
                {
                    LastError = err.Message;
                }
            }
            else
            {
                try
                {
                    if (connDb.State != System.Data.ConnectionState.Open)
                        connDb.Open();
                }
                catch (Exception err)
                {
                    LastError = err.Message;
                }
            }
            bool result = false;
            if (connDb != null)
                result = (connDb.State == System.Data.ConnectionState.Open);
            return result;
        }
        public bool dbConnect()
        {
            return dbConnect(string.Empty);
        }

        public bool Connected()
        {
            return connDb != null && connDb.State == ConnectionState.Open;
        }

        /// <summary>
        /// Commits any open transaction, then closes each registered statement. Close(false) keeps
        /// statements from calling RemoveStmt, which would change the list while this loop
        /// enumerates it. Clearing the list afterwards means later RemoveStmt calls find nothing.
        /// </summary>
        public void Close()
        {
            EndTransaction();
            foreach (SqlStmt stmt in stmts)
            {
                if (stmt != null)
                    stmt.Close(false);
            }
            stmts.Clear();

            if (connDb != null)
            {
                connDb.Close();
                connDb.Dispose();
                connDb = null;
            }
        }

        /// <summary>
        /// Strips the text up to the first dot and all brackets, e.g. "dbo.[Orders]" becomes
        /// "Orders" and "a.b.c" becomes "b.c". A name starting with a dot keeps it.
        /// </summary>
        public string FixUpTable(string tableName)
        {
            string result = tableName;
            int i = result.IndexOf(".");
            if (i > 0)
                result = result.Substring(i + 1);
            result = result.Replace("[", "").Replace("]", "");
            return result;
        }

        /// <summary>
        /// Lowercased names matched against the provider's Restrictions rows: the first pair finds
        /// the owner slot of Tables/Views, the detail pair the table slot of
        /// Columns/IndexColumns/Indexes.
        /// </summary>
        private static string[] fCollectionNames = { "tables", "views" };
        private static string[] fRestrictionNames = { "owner", "table_schema", "table_schem", "databasename" };
        private static string[] fDetailCollectionNames = { "columns", "indexcolumns", "indexes" };
        private static string[] fDetailRestrictionNames = { "table", "tablename", "table_name" };

        /// <summary>
        /// Case-insensitive match on schemaName, used with FindIndex.
        /// </summary>
        private static Predicate<schemaLayout> ByName(string name)
        {
            return delegate(schemaLayout sl) { return String.Compare(sl.schemaName, name, true) == 0; };
        }

        /// <summary>
        /// For each Restrictions row, pass 0 checks the Tables/Views collections with owner-like
        /// names, and pass 1 checks the column/index collections with table-like names. A match is
        /// stored at position RestrictionNumber - 1. Example: a Columns row named "table" with
        /// number 3 gives [null, null, "table"]. One matching row per collection is assumed; a
        /// second would be appended after the first. Needs an open connection, and exceptions are
        /// not caught here.
        /// </summary>
        public void SetupRestrictions()
        {
            SchemaGet.Clear();
            DataTable rests = dbConnection.GetSchema("Restrictions");
            if (rests != null)
            {
                List<string> restrictionNames = new List<string>(fRestrictionNames);
                List<string> collectionNames = new List<string>(fCollectionNames);
                List<string> detailRestrictionNames = new List<string>(fDetailRestrictionNames);
                List<string> detailCollectionNames = new List<string>(fDetailCollectionNames);
                foreach (DataRow rl in rests.Rows)
                {
                    string cName = rl.fetch("CollectionName").ToLower();
                    List<string> collections;
                    List<string> restrictions;
                    for (int pass = 0; pass < 2; pass++)
                    {
                        if (pass == 0 )
                        {
                            collections = collectionNames;
                            restrictions = restrictionNames;
                        } else
                        {
                            collections = detailCollectionNames;
                            restrictions = detailRestrictionNames;
                        }
                        if (collections.Contains(cName))
                        {
                            string rName = rl.fetch("RestrictionName").ToLower();
                            // The collection matched but the restriction is not the wanted kind,
                            // so the row is skipped. The two collection lists share no names, so
                            // pass 1 could not match it either.
                            if (!restrictions.Contains(rName))
                                break;

                            int ci = SchemaGet.FindIndex(ByName(cName));
                            if (ci < 0)
                            {
                                schemaLayout item = new schemaLayout();
                                item.schemaName = cName;
                                item.Restrictions = new System.Collections.ArrayList();
                                SchemaGet.Add(item);
                                ci = SchemaGet.FindIndex(ByName(cName));
                            }

                            int rl1 = rl.ifetch("RestrictionNumber");
                            rl1 -= 1;
                            // Pads with nulls so the restriction name lands at index
                            // RestrictionNumber - 1.
                            for (int i = 0; i < rl1; i++)
                                SchemaGet[ci].Restrictions.Add(null);
                            SchemaGet[ci].Restrictions.Add(rName);
                            break;
                        }
                    }
                }
                rests = null;
            }
        }

        private string[] GetRestrictions(ref string sname, string rest)
        {
            string v = string.Empty;
            return GetRestrictions(ref sname, rest, ref v);
        }

        /// <summary>
        /// Copies the stored layout, puts rest into its last slot and returns the copy, with rname
        /// set to the restriction name that was replaced. Example: Tables layout [null, "owner"]
        /// with rest "dbo" gives {null, "dbo"} and rname "owner". An empty array means no layout,
        /// and callers then query without restrictions.
        /// </summary>
        private string[] GetRestrictions(ref string sname, string rest, ref string rname)
        {
            if (SchemaGet.Count == 0)
                SetupRestrictions();

            string[] Result = new string[0];
            rname = string.Empty;
            int i = SchemaGet.FindIndex(ByName(sname));
            // Falls back to the Indexes layout and updates sname through ref, so the caller
            // queries "Indexes" instead.
            if (i < 0 && sname == "IndexColumns" )
            {
                sname = "Indexes";
                i = SchemaGet.FindIndex(ByName(sname));
            }
            if (i >= 0)
            {
                System.Collections.ArrayList restrs = new System.Collections.ArrayList(SchemaGet[i].Restrictions);
                if (restrs.Count > 0)
                {
                   rname = restrs[restrs.Count - 1].ToString();
                   restrs[restrs.Count - 1] = rest;
                   Result = (String[]) restrs.ToArray(typeof (string));
                }
            }
            return Result;
        }

        public string[] GetTableNames()
        {
            return GetTableNames(false, string.Empty, false );
        }

        public string[] GetTableNames(bool view)
        {
            return GetTableNames(view, string.Empty, false );
        }

        public string[] GetTableNames(string owner)
        {
            return GetTableNames(false, owner, false );
        }

        public string[] GetTableNames(bool view, string owner)
        {
            return GetTableNames(view, owner, false);
        }

        /// <summary>
        /// Case-insensitive check against the unfiltered-owner list, whose names carry no owner
        /// prefix.
        /// </summary>
        public bool tableExists(string tableName)
        {
            return GetTableNames().Contains( tableName, StringComparer.OrdinalIgnoreCase );
        }

        /// <summary>
        /// Filters by owner through the restriction layout. If the filtered query returns no rows,
        /// the unfiltered list is used, so an owner with no tables lists every table. all skips
        /// filtering and prefixes each name with the value of the column named like the owner
        /// restriction and a dot, when that value is non-empty. On error, the names gathered so far
        /// are returned and the message goes to LastError.
        /// </summary>
        public string[] GetTableNames(bool view, string owner, bool all)
        {
            var result = new List<string>();
            try
            {
                if (!Connected())
                    dbConnect();
                DataTable tb = null;
                String tbl = view ? "Views" : "Tables";
                string rest = string.Empty;
                string[] rv = GetRestrictions(ref tbl, owner, ref rest);
                if (all || rv.Length == 0)
                    tb = dbConnection.GetSchema(tbl);
                else
                {
                    tb = dbConnection.GetSchema(tbl, rv);
                    if (tb.Rows.Count == 0)     // no tables in schema
                        tb = dbConnection.GetSchema(tbl);
                }
                string tn;
                foreach (System.Data.DataRow dr in tb.Rows)
                {
                    if (all)
                    {
                        tn = dr.sfetch(rest);
                        if (tn.Length > 0)
                            tn += ".";
                    }
                    else
                        tn = string.Empty;

                    string f = "TABLE_NAME";
                    bool add = true;
                    // When listing tables, rows whose TABLE_TYPE is "view" (any case) are dropped;
                    // when listing views, every row is kept.
                    if (!view)   // exclude views
                        add = (dr.sfetch("TABLE_TYPE").ToLower() != "view");
                    if (add)
                        result.Add(tn + dr.sfetch(f));
                }
                tb = null;
            }
            catch (Exception err)
            {
                LastError = err.Message;
            }
            return result.ToArray();
        }

        /// <summary>
        /// Restriction slot 3 filters by table name, and column 1 of the first row is taken as the
        /// owner. Empty when no row matches or the value is NULL. Exceptions are not caught here.
        /// </summary>
        public string GetOwner(string tableName)
        {
            string result = string.Empty;
            string[] rest = { null, null, tableName };
            DataTable tb = dbConnection.GetSchema("Tables", rest);
            if (tb.Rows.Count > 0 && !Convert.IsDBNull(tb.Rows[0][1]))
                result = myConvert.ToString(tb.Rows[0][1]);
            return result;
        }

        public DataTable GetSchema(string tableName)
        {
            return GetSchema(tableName, false);
        }

        public String[][] GetSchemasa(string tableName)
        {
            return myConvert.DataTableToStringArray( GetSchema(tableName, false));
        }

        public String[][] GetSchemasa(string tableName, bool index)
        {
            return myConvert.DataTableToStringArray(GetSchema(tableName, index));
        }

        /// <summary>
        /// Consumes nFields by removing each requested field (lowercased); nFields must already be
        /// lowercase. Returns 1 when the index columns equal the fields exactly, 2 when the only
        /// extra column is "id", and 0 otherwise, including empty nFields or any missing field.
        /// Example: nFields [name, id] with fields [Name] leaves [id], so the result is 2.
        /// </summary>
        private int checkFields(List<string> nFields, string[] fields)
        {
            int result = 0;
            if (nFields.Count > 0)
            {
                bool fnd = true;
                foreach (string fld in fields)
                {
                    if (nFields.Contains(fld.ToLower()))
                        nFields.Remove(fld.ToLower());
                    else
                    {
                        fnd = false;
                        break;
                    }
                }
                if (fnd)
                {
                    if (nFields.Count == 0)
                        result = 1;
                    else if (nFields.Count == 1 && nFields[0] == "id")
                        result = 2;
                }
            }
           return result;
        }

        public string checkIndex(string tableName, string[] fields)
        {
            int dum;
            return checkIndex(tableName, fields, out dum);
        }

        // idInc:  0-none, 1-indexExist, 2-index add id else add index
        public string checkIndex(string tableName, string[] fields, out int idInc)
        {
           idInc = 0;
           string result = string.Empty;
           if (fields.Length > 0)
           {
              string index = "-=-=-";
              int rc = 0;
              List<string> nFields = new List<string>();
              DataTable TableS = GetSchema(tableName, true);
              foreach (System.Data.DataRow dr2 in TableS.Rows)
              {
                 string idxFnd = dr2["index_name"].ToString().ToLower();
                 if (idxFnd != index)
                 {
                    rc = checkFields(nFields, fields);
                    nFields.Clear();
                    if (rc > 0)
                    {
                       idInc = rc;
                       result = index;
                       if (rc == 1)
                          break;
                    }
                    index = idxFnd;
                 }

                 string fld = dr2["column_name"].ToString().ToLower();
                 nFields.Add(fld);
              }
              // The last group never hits a name change, so it is checked here. Its 1 overrides an
              // earlier 2, and its 2 is used only if nothing was found before.
              if (idInc != 1)
              {
                 rc = checkFields(nFields, fields);
                 if (rc > 0)
                 {
                    idInc = rc;
                    if (rc == 1 || result == string.Empty)
                       result = index;
                 }
              }
           }
           return result;
        }

        private string GetUser()
        {   return getConnKey( new string[] { "user id", "uid", "user" } ); }

        public string getConnKey( string key )
        {
           return getConnKey(new string[] { key });
        }

        /// <summary>
        /// Parses ConnectionData and returns the value of the first builder key equal, ignoring
        /// case, to any requested key. Empty when none match or ConnectionData is empty.
        /// </summary>
        public string getConnKey(string[] keys)
        {
           System.Data.Common.DbConnectionStringBuilder dbConn = new System.Data.Common.DbConnectionStringBuilder();
           dbConn.ConnectionString = ConnectionData;
           foreach (string i in dbConn.Keys)
           {
              foreach (string key in keys)
              {
                 if (i.ToLower() == key.ToLower())
                    return (string)dbConn[i];
              }
           }
           return string.Empty;
        }

        /// <summary>
        /// Connects if needed, strips owner and brackets, and queries Columns or IndexColumns
        /// filtered by table name. Without a layout it returns an empty table. Any failure gives an
        /// empty table and sets LastError.
        /// </summary>
        public DataTable GetSchema(string tableName, bool index)
        {
            DataTable Result = new DataTable();
            try
            {
                if (!Connected())
                    dbConnect();
                tableName = FixUpTable(tableName);
                string collect = index ? "IndexColumns" : "Columns";
                string[] rv = GetRestrictions(ref collect, tableName );
                if (rv.Length != 0 )
                    Result = dbConnection.GetSchema(collect, rv);
                // When the index query finds nothing, the owner is looked up and placed in the
                // slot before the table name, e.g. {null, null, "Orders"} becomes {null, "dbo",
                // "Orders"}, and "Indexes" is queried instead.
                if (index && Result.Rows.Count == 0 && rv.Length > 1)
                {
                    string oname = GetOwner(tableName);
                    if (oname.Length > 0)
                    {
                       rv[rv.Length - 2] = oname;
                       Result = dbConnection.GetSchema("Indexes", rv);
                    }
                }
                try
                {
                    // Sorting by INDEX_NAME then ORDINAL_POSITION groups each index's columns,
                    // which checkIndex depends on. If sorting fails (for example INDEX_NAME is
                    // missing), the unsorted table is kept.
                    if (Result.Columns.Contains("ORDINAL_POSITION"))
                    {
                        if (index)
                            Result.DefaultView.Sort = "INDEX_NAME,ORDINAL_POSITION";
                        else
                            Result.DefaultView.Sort = "ORDINAL_POSITION";
                        Result = Result.DefaultView.ToTable();
                    }
                }
                catch
                {
                }
            }
            catch (Exception err)
            {
                LastError = err.Message;
                Result = new DataTable();
            }
            return Result;
        }

        /// <summary>
        /// Lowercased column name to lowercased data type. A repeated column name makes Add throw;
        /// that is caught and the entries collected so far are returned.
        /// </summary>
        public Dictionary<string, string> TableLayout(string Table)
        {
            Dictionary<string, string> Result = new Dictionary<string, string>();
            DataTable TableS = GetSchema(Table, false);
            try
            {
                foreach (System.Data.DataRow dr2 in TableS.Rows)
                {
                    Result.Add(dr2["COLUMN_NAME"].ToString().ToLower(), dr2["DATA_TYPE"].ToString().ToLower());
                }
            }
            catch
            {
            }
            return Result;
        }

        /// <summary>
        /// Lowercased column names in ordinal order; empty on any failure.
        /// </summary>
        public string[] FieldList(string Table)
        {
            List<string> Result = new List<string>();
            DataTable TableS = GetSchema(Table, false);
            try
            {
                foreach (System.Data.DataRow dr2 in TableS.Rows)
                    Result.Add(dr2["COLUMN_NAME"].ToString().ToLower());
            }
            catch
            {
            }
            return Result.ToArray();
        }

        /// <summary>
        /// Case-insensitive match on COLUMN_NAME; false when the schema query fails and returns an
        /// empty table.
        /// </summary>
        public bool FieldExist(string Table, string Field)
        {
            bool found = false;
            DataTable TableS = GetSchema(Table, false);
            foreach (System.Data.DataRow dr2 in TableS.Rows)
            {
                if (dr2.sfetch("COLUMN_NAME").ToLower() == Field.ToLower())
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        private string GetConnectionString()
        {
            return GetConnectionString(string.Empty);
        }

        /// <summary>
        /// An empty name means "connectionString". After the exact lookup fails, the first entry
        /// whose name contains the text (case-sensitive) is taken, first from the exe config file,
        /// then from the ConfigurationManager collection. Example: "Main" matches an entry named
        /// "MainDb". Returns empty when nothing matches.
        /// </summary>
        private string GetConnectionString(string ConnectName)
        {
            if (ConnectName == string.Empty)
                ConnectName = "connectionString";

            ConnectionStringSettings connectionString = ConfigurationManager.ConnectionStrings[ConnectName];
            if (connectionString == null)     // look by partial name match
            {
                try
                {
                    Configuration cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    for (int i = 0; i < cfg.ConnectionStrings.ConnectionStrings.Count; i++)
                    {
                        if (cfg.ConnectionStrings.ConnectionStrings[i].Name.Contains(ConnectName))
                        {
                            connectionString = cfg.ConnectionStrings.ConnectionStrings[i];
                            break;
                        }
                    }
                }
                catch
                {
                }
                if (connectionString == null)
                {
                    try
                    {
                        for (int i = 0; i < ConfigurationManager.ConnectionStrings.Count; i++)
                        {
                            if (ConfigurationManager.ConnectionStrings[i].Name.Contains(ConnectName))
                            {
                                connectionString = ConfigurationManager.ConnectionStrings[i];
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            if (connectionString != null)
                return connectionString.ConnectionString;
            return string.Empty;
        }

        /// <summary>
        /// ConfigStr and ConnectionData stay empty, so dbConnect can only reopen this connection;
        /// Close still disposes it.
        /// </summary>
        public SqlConn(SqlConnection cDb)
        {
            connDb = cDb;
        }
    }
}
