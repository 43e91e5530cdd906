/*
 * Runs SQL text over a SqlConn's connection, binding queued named parameters. The current row of a
 * forward-only SqlDataReader is read through typed fetch methods that find columns by name. Each
 * statement registers with its SqlConn, and statements built from a config string or no argument
 * create their own SqlConn and close it on Close(). Execution opens the connection, creates a
 * command if none is held, attaches any open transaction, and moves the parameter queue onto the
 * command. It then either opens a reader or records RowsAffected. Static TimeOverEvent subscribers
 * get the elapsed seconds of each execute and row read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace NorleRio
{   
    public class SqlStmt
    {
        /// <summary>
        /// Created lazily by DoSql; rdrClose disposes it whenever a reader was open, so each reader
        /// query gets a fresh command.
        /// </summary>
        private SqlCommand cmd;
        /// <summary>
        /// At most one open reader; the next DoSql or Close closes it.
        /// </summary>
        private SqlDataReader rdr = null;
        private SqlConn fParent;
        /// <summary>
        /// Set from ExecuteNonQuery; reset to 0 before each execute, so reader queries leave it 0.
        /// </summary>
        public int RowsAffected;

        // Database timeout detection
        private static event TimeOverEventHandler timeOverEvent;
        public delegate void TimeOverEventHandler(Object sender, double totSecs, string func, string cmd);

        public static event TimeOverEventHandler TimeOverEvent
        {
            add
            {
                // Skips a handler already in the invocation list, so subscribing twice still gives
                // one call.
                if (timeOverEvent == null || !timeOverEvent.GetInvocationList().Contains(value))
                    timeOverEvent += value;
            }
            remove { timeOverEvent -= value; }
        }

        private ArrayList ParamKeys = new ArrayList();

        public string LastError = string.Empty;
        /// <summary>
        /// True when there is no current row; hasData returns the opposite.
        /// </summary>
        private Boolean rdrEOF = true;

        /// <summary>
        /// Name-to-value queue consumed and cleared by the next execute. Parameters bind by name,
        /// so the Hashtable's undefined order does not matter.
        /// </summary>
        private Hashtable SQLParams = new Hashtable();

        /// <summary>
        /// Lowercased column names of the current reader, filled on first lookup and cleared by
        /// rdrClose.
        /// </summary>
        private List<string> frdrFields = new List<string>();
        /// <summary>
        /// True when this statement created its own SqlConn and so closes it in Close().
        /// </summary>
        private bool createdSqlConn = false;

        /// <summary>
        /// Shares the given connection; conn.Close will also close this statement.
        /// </summary>
        public SqlStmt(SqlConn conn)
        {
            fParent = conn;
            fParent.AddStmt(this);
        }

        public Hashtable Params
        {
            get { return SQLParams; }
            set { SQLParams = value; }
        }

        public Boolean Connected()
        {
            return fParent.dbConnection != null && fParent.dbConnection.State == ConnectionState.Open;
        }

        public SqlDataReader Reader
        {
            get { return rdr; }
        }

        /// <summary>
        /// Loads every row into a DataTable; a failed query gives an empty table.
        /// </summary>
        public System.Data.DataTable DoSQLdt(string selectStr)
        {
            var rv = DoSQLnr(selectStr);
            System.Data.DataTable dt = new System.Data.DataTable();
            if (rv != null)
                dt.Load(rv);
            return dt;
        }

        /// <summary>
        /// Reader mode is chosen only when the text starts with SELECT or EXEC (any case). Anything
        /// else, such as a leading space or WITH, runs through ExecuteNonQuery and returns null.
        /// </summary>
        public System.Data.SqlClient.SqlDataReader DoSQLnr(string selectStr)
        {
            return DoSql(selectStr, selectStr.StartsWith("SELECT", StringComparison.CurrentCultureIgnoreCase)
                   || selectStr.StartsWith("EXEC", StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// For a reader this moves to the first row and returns whether one exists. For a non-query
        /// it returns true when rows were affected, and a failed select gives false.
        /// </summary>
        public bool DoSQL(string selectStr, bool select)
        {
            DoSql(selectStr, select);
            if (rdr != null)
                return dbSkip();
            return !select && RowsAffected > 0;
        }

        public bool DoSQL(string selectStr)
        {
            return DoSQL(selectStr, selectStr.StartsWith("SELECT", StringComparison.CurrentCultureIgnoreCase)
                   || selectStr.StartsWith("EXEC", StringComparison.CurrentCultureIgnoreCase));
        }

        public bool DoSQLne(string selectStr)
        {
            return DoSQL(selectStr, selectStr.StartsWith("SELECT", StringComparison.CurrentCultureIgnoreCase)
                   || selectStr.StartsWith("EXEC", StringComparison.CurrentCultureIgnoreCase));
        }

        public bool DoSQLFormat(string selectStr, params object[] args)
        {
            // each argument is bound as a parameter @p0, @p1, ... in place of {0}, {1}, ...
            object[] names = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                names[i] = "@p" + i;
                Add(names[i], args[i]);
            }
            return DoSQL(string.Format(selectStr, names));
        }

        /// <summary>
        /// Returns the open reader in select mode, and null for non-queries or on failure, with the
        /// message in LastError.
        /// </summary>
        private SqlDataReader DoSql(string selectStr, bool select)
        {
            try
            {
                // Start time for the TimeOverEvent report.
                var st = new System.TimeSpan(System.DateTime.Now.Ticks);
                LastError = string.Empty;
                // Closes the previous reader, which also disposes the command if a reader was
                // open.
                rdrClose();
                rdrEOF = true;

                // Called on every execute; the result is ignored, and a missing connection object
                // leads to the "Not Connected" exception below.
                fParent.dbConnect();

                if (cmd == null && fParent.dbConnection != null)
                    cmd = fParent.dbConnection.CreateCommand();

                if (cmd != null)
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = selectStr;
                    if (fParent.InTransaction())
                        cmd.Transaction = fParent.GetTransaction();

                    // Queued parameters apply to this one execution only and are cleared once
                    // added.
                    if (SQLParams.Count > 0)
                    {
                        foreach (System.Collections.DictionaryEntry de in SQLParams)
                        {
                            cmd.Parameters.Add(new SqlParameter((string)de.Key, de.Value));
                        }
                        SQLParams.Clear();
                    }

                    cmd.CommandTimeout = fParent.defTimeOut;
                    RowsAffected = 0;
                    if (select)
                        rdr = cmd.ExecuteReader();
                    else
                    {
                        RowsAffected = cmd.ExecuteNonQuery();
                        rdr = null;
                    }
                    try
                    {
                        // Handler exceptions are swallowed, so a failing subscriber can't fail the
                        // query.
                        if (timeOverEvent != null)
                            timeOverEvent(this, new System.TimeSpan(System.DateTime.Now.Ticks).Subtract(st).TotalSeconds, "DoSQL", selectStr);
                    }
                    catch
                    {
                    }
                }
                else
                    throw new System.Exception("Not Connected to DataSource!");
            }
            catch (Exception err)
            {
                // On failure the parameter queue is dropped too, so the next statement starts
                // clean.
                LastError = err.Message;
                SQLParams.Clear();
                rdrClose();
            }
            // Set from HasRows before any Read, so hasData is already true after DoSQLnr for a
            // non-empty result.
            if (rdr != null)
                rdrEOF = !rdr.HasRows;
            return rdr;
        }

        public bool DoSQL(string selectStr, ArrayList Params)
        {
            if (Params != null)
            {
                for (int i = 0; i + 1 < Params.Count; i += 2)
                    Add(Params[i], Params[i + 1]);
            }
            return DoSQL(selectStr);
        }

        /// <summary>
        /// Doubles single quotes for inlining into SQL text, e.g. "O'Neil" becomes "O''Neil".
        /// </summary>
        public string FixQuote(string s)
        {
            return s.Replace("'", "''");
        }

        /// <summary>
        /// Advances the reader. Returns false at the end, with no reader, or when Read throws. If a
        /// TimeOverEvent handler throws, the message goes to LastError but the Read result is still
        /// returned.
        /// </summary>
        public bool dbSkip()
        {
            bool Result = false;
            if (rdr != null)
            {
                try
                {
                    var st = new System.TimeSpan(System.DateTime.Now.Ticks);
                    Result = rdr.Read();
                    rdrEOF = !Result;
                    if (timeOverEvent != null)
                        timeOverEvent(this, new System.TimeSpan(System.DateTime.Now.Ticks).Subtract(st).TotalSeconds, "dbSkip", cmd.CommandText);
                }
                catch (Exception err)
                {
                    LastError = err.Message;
                }
            }

            return Result;
        }

        #region SqlParams
        /// <summary>
        /// A name already queued makes Hashtable.Add throw ArgumentException.
        /// </summary>
        public void Add(object field, object data)
        {
            SQLParams.Add( field, data );
        }

        public Hashtable SqlParameters
        {
            get { return SQLParams; }
        }

        /// <summary>
        /// Drops queued parameters and marks no current row; an open reader stays open.
        /// </summary>
        public void Clear()
        {
            SQLParams.Clear();
            rdrEOF = true;
        }
        #endregion

        #region FetchCode
        public Boolean hasData()
        {
            return !rdrEOF;
        }

        /// <summary>
        /// Indexes beyond the reader's column count give null, as do read errors such as reading
        /// before the first dbSkip. SQL NULL comes back as DBNull.
        /// </summary>
        public object ofetch(int column)
        {
            object Result;

            if (rdrColumn(column))
            {
                try
                {
                    Result = rdr[column];
                }
                catch
                {
                    Result = null;
                }
            }
            else
                return null;
            return Result;
        }

        /// <summary>
        /// Name lookup ignores case and takes the first column with that name. An unknown name
        /// gives null.
        /// </summary>
        public object ofetch(string field)
        {
            object Result;
            int c = rdrFieldToColumn(field);
            if (c >= 0)
            {
                try
                {
                    Result = rdr[c];
                }
                catch
                {
                    Result = null;
                }
            }
            else
                return null;
            return Result;
        }

        public string fetch(string field)
        {
            // TrimEnd(null) removes trailing whitespace, such as padding from fixed-length
            // character columns.
            return myConvert.ToString(ofetch(field)).TrimEnd(null);
        }

        public bool bfetch(string field)
        {
            return myConvert.ToBoolean(ofetch(field));
        }

        public double dfetch(string field)
        {
            return myConvert.ToDouble(ofetch(field));
        }

        public bool tfetch(string field)
        {
            return ifetch(field) != 0;
        }

        public int ifetch(string field)
        {
           return myConvert.ToInt32(ofetch(field));
        }

        public long lfetch(string field)
        {
            return myConvert.ToInt64(ofetch(field));
        }

        public DateTime dtfetch(string field)
        {
            return myConvert.ToDateTime(ofetch(field));
        }

        public byte[] btfetch(string field)
        {
            return myConvert.ToByteArray(ofetch(field));
        }

        public List<string> lsfetch(string field)
        {
            return lsfetch(field, ',');
        }

        /// <summary>
        /// An empty value gives an empty list; "a,,b" gives ["a", "", "b"].
        /// </summary>
        public List<string> lsfetch( string field, char sep )
        {
            List<string> list = new List<string>();
            string val = fetch( field );
            if ( val != String.Empty )
               list = new List<string>(val.Split( sep ));
            return list;
        }

        /// <summary>
        /// True only for DBNull; an unknown field gives null and so false.
        /// </summary>
        public bool IsNull(string field)
        {
            return ofetch(field) is System.DBNull;
        }

        public bool nullDate(string field)
        {
            return dtfetch(field) == DateTime.MinValue;
        }

        #endregion
        #region rdrMethods
        /// <summary>
        /// Cancels and drops the command but leaves the reader open; a later rdrClose then only
        /// closes the reader.
        /// </summary>
        public void cmdAbort()
        {
            if (cmd != null)
            {
                try
                {
                    cmd.Cancel();
                }
                catch
                {
                }
                cmd = null;
            }
        }

        /// <summary>
        /// Cancels the command before closing the reader, so closing does not have to read through
        /// the remaining rows. The command is disposed only when a reader was open; after a
        /// non-query it is kept for reuse.
        /// </summary>
        public void rdrClose()
        {
            if (rdr != null)
            {
                if (cmd != null)
                {
                    try
                    {
                        cmd.Cancel();
                    }
                    catch
                    {
                    }
                    cmd.Dispose();
                    cmd = null;
                }
                if (!rdr.IsClosed)
                {
                    try
                    {
                        rdr.Close();
                    }
                    catch
                    { }
                }
                rdr = null;
            }
            frdrFields.Clear();
        }

        private void rdrGetFieldList()
        {
            try
            {
                // Built once per reader from the first schema-table column, the column name.
                // Errors leave the list empty, so name lookups return -1.
                if (frdrFields.Count < 1 && rdr != null)
                {
                    var schemaTable = rdr.GetSchemaTable();
                    if (schemaTable != null)
                    {
                        foreach (System.Data.DataRow drCol in schemaTable.Rows)
                        {
                            frdrFields.Add(drCol[0].ToString().ToLower());
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public int rdrFieldToColumn(string field)
        {
           rdrGetFieldList();
           return frdrFields.IndexOf( field.ToLower() );
        }

        public Boolean rdrColumn(int c)
        {
            rdrGetFieldList();
            return c >= 0 && c < frdrFields.Count;
        }

        public string[] rdrFields()
        {
            rdrGetFieldList();
            return frdrFields.ToArray();
        }

        /// <summary>
        /// The DataType of each result column as text; empty when there is no reader.
        /// </summary>
        public string[] rdrTypes()
        {
           List<string> lst = new List<string>();
           try
           {
              if (rdr != null)
              {
                 var schemaTable = rdr.GetSchemaTable();
                 if (schemaTable != null)
                 {
                    foreach (var drCol in schemaTable.Rows)
                    {
                       lst.Add(((System.Data.DataRow)drCol).fetch("DataType"));
                    }
                 }
              }
           }
           catch
           {
           }
           return lst.ToArray();
        }

        /// <summary>
        /// The whole reader schema table as strings; empty when there is no reader or on error.
        /// </summary>
        public string[][] rdrGetStructure()
        {
            var result = new string[0][];
            try
            {
                if (rdr != null)
                    result = myConvert.DataTableToStringArray(rdr.GetSchemaTable());
            }
            catch
            {
            }
            return result;
        }
        #endregion

        public void Close()
        {
            Close(true);
        }

        /// <summary>
        /// SqlConn.Close passes false because it is enumerating its list. With true, the statement
        /// unregisters. If it also owns its SqlConn, that SqlConn is closed, which commits any
        /// transaction and closes the other statements on it.
        /// </summary>
        public void Close(bool Remove)
        {
            rdrClose();
            if (cmd != null)
            {
                cmd.Dispose();
                cmd = null;
            }
            if (Remove)
                fParent.RemoveStmt(this);
            if (createdSqlConn && Remove)
              fParent.Close();
        }

        public SqlConn Conn
        {
            get { return fParent; }
        }

        /// <summary>
        /// The string is resolved as a connectionStrings entry name or a literal on the first
        /// execute.
        /// </summary>
        public SqlStmt(string configString)
        {
            fParent = new SqlConn(configString);
            fParent.AddStmt(this);
            createdSqlConn = true;
        }

        public SqlStmt()
        {
            fParent = new SqlConn( string.Empty );
            fParent.AddStmt(this);
            createdSqlConn = true;
        }

        /// <summary>
        /// Does not own the connection, so dbConnect here returns false and Close() leaves the
        /// connection open.
        /// </summary>
        public SqlStmt(SqlConnection connDb)
        {
            fParent = new SqlConn(connDb);
            fParent.AddStmt(this);
        }

        public SqlConnection dbConnection
        {
            get 
            { 
                return fParent.dbConnection; 
            }
        }

        public bool dbConnect(string configString)
        {
            // Only statements that own their SqlConn connect through this; DoSql calls the SqlConn
            // directly, so queries are unaffected.
            return createdSqlConn && fParent.dbConnect(configString);
        }

        public bool dbConnect()
        {
            return dbConnect(string.Empty);
        }

        public string ConnectionData
        {
            get { return fParent.ConnectionData; }
            // Clearing ConfigStr leaves the given string to be used, still passed through
            // buildConnStr, when the next connection is created.
            set {
               fParent.ConfigStr = "";
               fParent.ConnectionData = value; }
        }

        public string ConfigStr
        {
            get { return fParent.ConfigStr; }
            // Clearing ConnectionData makes the next new connection resolve ConfigStr again.
            set {
               fParent.ConnectionData = "";
               fParent.ConfigStr = value; }
        }

        /// <summary>
        /// Shared by every statement on the same SqlConn.
        /// </summary>
        public int cmdTimeOut
        {
            get { return fParent.defTimeOut; }
            set { fParent.defTimeOut = value; }
        }

        private static string ParseKeys(string select, ArrayList keys)
        {
            keys.Clear();
            int j=-1;
            string keyS = string.Empty;
            while (true)
            {
                try
                {
                    j = select.IndexOf("@",j+1);
                    if (j >= 0)
                    {
                        int k = j + 1;
                        for (; k < select.Length; k++)
                        {
                            if ((select[k] < 'A' && (select[k] < '0' || select[k] > '9')) || select[k] > 'z' || (select[k] != '_' && select[k] > 'Z' && select[k] < 'a'))
                                break;
                        }
                        keyS = select.Substring(j, k - j);
                        keys.Add(keyS);
                    }
                    else
                        break;
                }
                catch
                {
                    break;
                }

            }

            string selectStr = select;
            try
            {
                ArrayList sortKeys = new ArrayList(keys);
                while (sortKeys.Count > 0)
                {
                    int largest = 0;
                    int lrgElement = 0;
                    for (int i = 0; i < sortKeys.Count; i++)
                    {
                        int cnt = sortKeys[i].ToString().Length;
                        if (cnt > largest)
                        {
                            largest = cnt;
                            lrgElement = i;
                        }
                    }
                    selectStr = selectStr.Replace(sortKeys[lrgElement].ToString(), "?");
                    sortKeys.RemoveAt(lrgElement);
                }
            }
            catch
            {
            }
            for (int i = 0; i < keys.Count; i++)
                keys[i] = keys[i].ToString().ToLower();
            return selectStr;
        }

        /// <summary>
        /// Counts removed characters, e.g. CountChars("'", "a'b'c") is 2. For a longer ch the
        /// result is occurrences times its length.
        /// </summary>
        public static int CountChars(string ch, string s)
        {
            return (s.Length - s.Replace(ch, string.Empty).Length);
        }
    }
}
