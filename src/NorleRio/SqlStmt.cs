/*
 * Runs Firebird SQL through a command and a forward-only reader that belong to a parent SqlConn,
 * which supplies the connection, transaction, timeout and message log. Every execution goes
 * through the private DoSql, which closes the previous reader, binds the pending parameters and
 * then empties them, runs the text as a query or a non-query, reports elapsed time to the static
 * TimeOverEvent, and turns exceptions into LastError plus a log entry. The usual order of calls is
 * Add for parameters, then DoSQL, then the fetch methods, with dbSkip to advance. The fetch
 * methods find columns by case-insensitive name through a cached list of schema names and convert
 * the value with myConvert.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using System.Data;


namespace NorleRio
{
    public class SqlStmt
    {
        /// <summary>
        /// totSecs is the elapsed wall-clock time in seconds, func is "DoSQL" or "dbSkip", and cmd
        /// is the statement text.
        /// </summary>
        public delegate void TimeOverEventHandler(object sender, double totSecs, string func, string cmd);
        /// <summary>
        /// Static, so a single subscriber list is shared by all SqlStmt instances.
        /// </summary>
        static event TimeOverEventHandler timeOverEvent;
        public static event TimeOverEventHandler TimeOverEvent
        {
            add
            {
                // Adding a delegate that is already subscribed is ignored, so a handler never runs
                // twice for one event.
                if (timeOverEvent == null || !timeOverEvent.GetInvocationList().Contains(value))
                    timeOverEvent += value;
            }
            remove
            {
                timeOverEvent -= value;
            }
        }

        private SqlConn fParent;
        private FirebirdSql.Data.FirebirdClient.FbCommand cmd = null;
        private FirebirdSql.Data.FirebirdClient.FbDataReader rdr = null;
        private ArrayList ParamKeys = new ArrayList();
        /// <summary>
        /// Reset at the start of every DoSql. Holds the message of the last exception caught in
        /// DoSql or dbSkip.
        /// </summary>
        public string LastError = string.Empty;
        /// <summary>
        /// Maps parameter names to values. DoSql binds them to the next statement only and then
        /// clears them, on success and on failure.
        /// </summary>
        private Hashtable SQLParams = new Hashtable();		// Arguments for parameterized query

        /// <summary>
        /// Reset to 0 before each execution and set only by a non-query, so it stays 0 after a
        /// select.
        /// </summary>
        public int RowsAffected = 0;						// DoSQL("update bla")
        /// <summary>
        /// True only when this instance built its own SqlConn. It decides whether dbConnect(string)
        /// does anything and whether Close also closes the connection.
        /// </summary>
        private bool createdSqlConn = false;
        /// <summary>
        /// True until a reader with rows exists or a Read succeeds. hasData returns its negation.
        /// </summary>
        private bool rdrEOF = true;
        /// <summary>
        /// Lower-cased column names of the current reader, filled lazily and emptied by rdrClose.
        /// </summary>
        private List<string> frdrFields = new List<string>();

        public SqlStmt(SqlConn conn)
        {
            // With a caller-supplied SqlConn, createdSqlConn stays false, so Close never closes
            // this shared connection.
            fParent = conn;
            fParent.AddStmt(this);
        }

        public Hashtable Params
        {
            get { return SQLParams; }
            // Replaces the pending-parameter table as a whole. Later Add calls write into the new
            // table.
            set { SQLParams = value; }
        }

        public bool Connected() {
            if (fParent.dbConnection != null)
                return fParent.dbConnection.State == ConnectionState.Open;
            return false;
        }
        
        public FirebirdSql.Data.FirebirdClient.FbDataReader Reader {
            get { return rdr; }
        }

        public DataTable DoSQLdt(string selectStr)
        {
             // DataTable.Load reads all rows. On an error, or for a statement classed as a
             // non-query, no reader comes back and the table is returned empty.
             FbDataReader dr = DoSQLnr(selectStr);
             DataTable dt = new DataTable();
             if (dr != null)
                 dt.Load(dr);                 
             return dt;
        }

        public FirebirdSql.Data.FirebirdClient.FbDataReader DoSQLnr(string selectStr)
        {
            // Returns the reader positioned before its first row, whereas DoSQL already reads the
            // first row.
            return DoSql(selectStr, selectStr.StartsWith("SELECT", StringComparison.CurrentCultureIgnoreCase)
                || selectStr.StartsWith("EXEC", StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// => statement is select
        /// </summary>
        /// <param name="selectStr"></param>
        /// <returns></returns>
        public bool DoSQL(string selectStr, bool select)
        {
            // For a query the first row is read here, so callers can fetch at once and call dbSkip
            // for the following rows; true means a row is available. For a non-query the result is
            // true when at least one row changed. After an error the result is false in both
            // cases.
            DoSql(selectStr, select);
            if (rdr != null)
                return dbSkip();
            else
                if (select)
                    return false;
            return RowsAffected > 0;
        }

        /// <summary>
        /// statement returns cursor (currently read-only forward)
        /// </summary>
        /// <param name="selectStr"></param>
        /// <returns></returns>
        public bool DoSQL(string selectStr)
        {
            // Only text that starts with SELECT or EXEC (any case) runs as a query. Leading
            // whitespace or any other first keyword makes it a non-query with no reader.
            return DoSQL(selectStr, selectStr.StartsWith("SELECT", StringComparison.CurrentCultureIgnoreCase)
                || selectStr.StartsWith("EXEC", StringComparison.CurrentCultureIgnoreCase));
        }
        public bool DoSQLne(string selectStr)
        {
            // Hides the parent's log for this one call, so a failure shows only in LastError. The
            // previous log is put back afterwards.
            MessLog msave = fParent.Mess;
            fParent.Mess = null;
            bool ret = DoSQL(selectStr, selectStr.StartsWith("SELECT", StringComparison.CurrentCultureIgnoreCase)
                || selectStr.StartsWith("EXEC", StringComparison.CurrentCultureIgnoreCase));
            fParent.Mess = msave;
            return ret;
        }
     

        public bool DoSQLFormat(string selectStr, params object[] args)
        {
            // The arguments are inserted as text, so literal braces in the SQL must be doubled and
            // quotes inside string values escaped, for example with FixQuote.
            return DoSQL(String.Format(selectStr, args));
        }
        /// <summary>
        /// Central executor. It returns the open reader for a query, and null for a non-query or
        /// after any failure.
        /// </summary>
        private FirebirdSql.Data.FirebirdClient.FbDataReader DoSql(string selectStr, bool select)
        {
            TimeSpan dts;
            try {
                dts = new TimeSpan(DateTime.Now.Ticks);
                LastError = string.Empty;
                // rdrClose also drops and disposes the command whenever a reader was open, so a
                // fresh command is created below in that case.
                rdrClose();
                rdrEOF = true;
                fParent.dbConnect();
                if (cmd == null)
                    if (fParent.dbConnection != null)
                        cmd = fParent.dbConnection.CreateCommand();
                if (cmd != null) {
                    // Removes the previous run's parameters, so only the pending set is bound.
                    cmd.Parameters.Clear();
                    cmd.CommandText = selectStr;
                    // Enlists the command in the parent's transaction while one is open; otherwise
                    // the command runs without an explicit transaction.
                    if (fParent.InTransaction()) {
                        cmd.Transaction = fParent.GetTransaction();
                    }

                    if (SQLParams.Count > 0) {
                        foreach (DictionaryEntry d in SQLParams) {
                            cmd.Parameters.Add(new FbParameter((string)d.Key, d.Value));
                        }
                        SQLParams.Clear();
                    }
                    // The timeout is read from the parent on every run, so changes through
                    // cmdTimeOut apply to the next statement.
                    cmd.CommandTimeout = fParent.defTimeOut;
                    RowsAffected = 0;
                    if (select)
                        rdr = cmd.ExecuteReader();
                    else {
                        RowsAffected = cmd.ExecuteNonQuery();
                        rdr = null;
                    }
                    // Exceptions thrown by a timing handler are swallowed, so a listener cannot
                    // make a successful statement count as failed.
                    try {
                        if (timeOverEvent != null) {
                            timeOverEvent(this, (new TimeSpan(DateTime.Now.Ticks)).Subtract(dts).TotalSeconds, "DoSQL", selectStr);
                        }
                    }
                    catch {
                    }
                }
                else
                    throw new System.Exception("Not Connected to DataSource!");
            }
            catch (System.Exception e) {
                // With maxErrMess 0 a single line "SQL Error - message" is logged. Otherwise the
                // statement is logged first, cut to maxErrMess characters plus "..." when it is
                // longer (20 gives the first 20 characters of a 50-character statement), then the
                // message indented. A negative maxErrMess logs the full statement.
                if (fParent.Mess != null) {
                    string errhead = "            ";
                    if (fParent.maxErrMess == 0)
                        errhead = "SQL Error - ";
                    else
                        fParent.Mess.Flush("SQL Error - " + ((fParent.maxErrMess > 0) && (selectStr.Length > fParent.maxErrMess) ? selectStr.Substring(0, fParent.maxErrMess) + "..." : selectStr));
                    fParent.Mess.Flush(errhead + e.Message);
                }
                LastError = e.Message;
                // Clears pending parameters so they cannot attach to the next statement, and
                // closes the reader so DoSql returns null.
                SQLParams.Clear();
                rdrClose();
            }

            if (rdr != null)
                rdrEOF = !rdr.HasRows;
            return rdr;
        }


        public bool DoSQL(string selectStr, ArrayList Params) {
            if (Params != null) {
                // Params holds alternating name and value entries. An odd trailing entry is
                // ignored.
                for (int i = 0; i + 1 < Params.Count; i += 2)
                    Add(Params[i], Params[i + 1]);
            }
            return DoSQL(selectStr);
        }


        public string FixQuote(string s) {
            // Doubles single quotes for use inside an SQL string literal, for example it's becomes
            // it''s.
            return s.Replace("'", "''");
        }

        /// <summary>
        /// Advances the reader and returns true while a row is available; with no reader it returns
        /// false.
        /// </summary>
        public bool dbSkip()
        { // return true: wenn Daten ok
            bool ret = false;
            if (rdr != null) {
                try {
                    TimeSpan dts = new TimeSpan(DateTime.Now.Ticks);
                    ret = rdr.Read();
                    rdrEOF = !ret;
                    // An exception from a timing handler here falls into the catch and is logged
                    // as a dbSkip exception, while ret keeps the result of Read.
                    if (timeOverEvent != null) {
                        timeOverEvent(this, (new TimeSpan(DateTime.Now.Ticks)).Subtract(dts).TotalSeconds, "dbSkip", cmd.CommandText);
                    }
                }
                catch (Exception e) {
                    if (fParent.Mess != null)
                        fParent.Mess.Flush("dbSkip() Exception - " + e.Message);
                    LastError = e.Message;
                }
            }
            return ret;
        }

        public void Add(object field, object data)
        {
            // Hashtable.Add throws on a key that is already pending, so the same parameter cannot
            // be added twice before execution.
            SQLParams.Add(field, data);
        }

        public Hashtable SqlParameters
        {
            get
            {
                return SQLParams;
            }
        }

        public void Clear()
        {
            // Drops pending parameters and marks no data, but leaves an open reader and its
            // command untouched.
            SQLParams.Clear();
            rdrEOF = true;
        }

        /// <summary>
        /// Static log that only the configString constructor copies into its new SqlConn.
        /// </summary>
        private static MessLog _sMess = null;
        public static MessLog stmtMess
        {
            set
            {
                _sMess = value;
            }
            get
            {
                return _sMess;
            }
        }

        public bool hasData() {
            return !rdrEOF;
        }
        public object ofetch(int column)
        {
            // Returns DBNull for an SQL NULL, because the value is not converted here. Returns
            // null when the index lies outside the schema or reading fails, for example with no
            // current row.
            if (rdrColumn(column))
            {
                try { return rdr[column]; }
                catch { return null; }
            }
            else
                return null;
        }
        public object ofetch(string field) {
            // Names are compared in lower case, so "Name" and "NAME" find the same column.
            int c = rdrFieldToColumn(field);
            if (c >= 0) {
                try {
                    return rdr[c];
                }
                catch { return null; }
            }
            else
                return null;
        } 

     
        // more display naming for fetch
        public string fetch(string field)
        {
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
            // Goes through ToInt32, so "1" or 5 give true, while the string "true" fails int
            // parsing, becomes 0 and gives false.
            return ifetch(field) != 0;
        }
        public int ifetch(string field)
        {
            return myConvert.ToInt32(ofetch(field));
        }
        public long lfetch(string field) {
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

       public List<string> lsfetch(string field) {
           return lsfetch(field, ',');
        }

        public List<string> lsfetch(string field, char sep)
        {
            List<string> l = new List<string>();
            string val = fetch(field);
            // An empty or NULL value gives an empty list. "a, b" with ',' gives "a" and " b",
            // because items are not trimmed.
            if (val != string.Empty) {
                l = new List<string>( val.Split(sep));
            }
            return l;
        }

        public bool IsNull(string field) {
            // True only for a real SQL NULL. A missing column returns null from ofetch and
            // therefore false.
            return ofetch(field) is DBNull;

        }

        public bool nullDate(string field) {
            // Also true when the column is missing or its value cannot be converted, since
            // ToDateTime then returns DateTime.MinValue.
            return dtfetch(field) == DateTime.MinValue;
        }

        /// <summary>
        /// Cancels and forgets the command without disposing it or touching the reader. The next
        /// DoSql creates a new command.
        /// </summary>
        public void cmdAbort() {
            if (cmd != null) {
                try { cmd.Cancel(); }
                catch { }
                cmd = null;
            }
        }

        /// <summary>
        /// Clears the field cache even when no reader is open.
        /// </summary>
        public void rdrClose()
        {
            if (rdr != null) {
                FbCommand rdrCmd = cmd;     // disposed once its reader is closed: closing commits the reader's implicit transaction
                if (cmd != null) {
                    // The command is cancelled and unhooked before the reader closes, so the next
                    // DoSql always builds a new command.
                    try { cmd.Cancel(); }
                    catch { }
                    cmd = null;
                }
                if (!rdr.IsClosed) {
                    try {
                        rdr.Close();
                    }
                    catch { }
                }
                rdr = null;
                if (rdrCmd != null) rdrCmd.Dispose();
            }
            frdrFields.Clear();
        }

        /// <summary>
        /// Filled only while empty, so the schema is read once per reader. An error leaves whatever
        /// names were already collected.
        /// </summary>
        private void rdrGetFieldList() {
                try {
                    if (frdrFields.Count < 1) {

                        if (rdr != null) {
                            DataTable st = rdr.GetSchemaTable();
                            if (st != null) {
                                foreach (DataRow dr in st.Rows)
                                    frdrFields.Add(dr[0].ToString().ToLower());
                            }
                        }
                    }
                }
                catch {
                }
        }

        public int rdrFieldToColumn(string field) {
            rdrGetFieldList();
            // Returns -1 for an unknown name. With duplicate column names it returns the first
            // index.
            return frdrFields.IndexOf(field.ToLower());          
        }

        public bool rdrColumn(int c) {
            rdrGetFieldList();
            return c >= 0 && c < frdrFields.Count;
        }

        public string[] rdrFields()
        {
            rdrGetFieldList();
            return frdrFields.ToArray();
        }


        /// <summary>
        /// Reads the schema's DataType entry for each column through the DataRow fetch extension,
        /// so each entry is a type name string. Errors give an empty or partial array.
        /// </summary>
        public string[] rdrTypes()
        {
            List<string> lst = new List<string>();
            try {
                
                if (rdr != null) {
                    DataTable st = rdr.GetSchemaTable();
                    if (st != null) {
                        foreach (DataRow dr in st.Rows) {
                          lst.Add(dr.fetch("DataType"));
                        }
                    }
                }
            }
            catch {
            }
            return lst.ToArray();
        }

       
        public string[][] rdrGetStructure()
        {
            // Uses the myConvert layout: the first row holds the schema headings and each
            // following row describes one column. Returns an empty array without a reader or on an
            // error.
            string[][] ret = new string[0][];
            try {
                if (rdr != null)
                    ret = myConvert.DataTableToStringArray(rdr.GetSchemaTable());
            }
            catch {
            }
            return ret;
        }

        /// <summary>
        /// Close(false) releases the reader and command but keeps the statement registered. Only
        /// Close(true) on a statement that created its own SqlConn closes that connection.
        /// </summary>
        public void Close(bool Remove)
        {
            rdrClose();
            if (cmd != null) {
                cmd.Dispose();
                cmd = null; 
            }
            if (Remove)
                fParent.RemoveStmt(this);
            if (createdSqlConn && Remove)
                fParent.Close();
        }

        public void Close() {
            Close(true);
        }

       public SqlConn Conn { get { return fParent; }  }

   /*********************** SqlConn wrappers **********************/


        public SqlStmt(String configString) {
            // Owns its connection, so Close(true) also closes the SqlConn. The static stmtMess
            // log, when set, replaces the connection's log.
            fParent = new SqlConn(configString); 
            fParent.AddStmt(this);
            if (_sMess != null)     // inherit class log defined as static SqlStmt.stmtMess
                fParent.Mess = _sMess;
            createdSqlConn = true;
        }

        public SqlStmt() {
            // Owns a connection created with an empty configuration.
            fParent = new SqlConn(String.Empty);
            fParent.AddStmt(this);
            createdSqlConn = true;
        }

        public SqlStmt(FirebirdSql.Data.FirebirdClient.FbConnection connDb) {
                // Wraps an existing FbConnection. The statement does not own the SqlConn, so
                // dbConnect(string) returns false and Close leaves the connection open.
                fParent= new SqlConn(connDb);
                fParent.AddStmt(this);
        }

         public FirebirdSql.Data.FirebirdClient.FbConnection dbConnection {
            get { return fParent.dbConnection; }
        }

         public bool dbConnect(string configString) {
             // Only a statement that owns its SqlConn may reconnect with new settings. Otherwise
             // nothing happens and false is returned.
             if (createdSqlConn)
                return fParent.dbConnect(configString);
             return false;
        }
         public bool dbConnect() {
             return dbConnect(String.Empty);
         }
      
        
         public String ConnectionData {
             get { return fParent.ConnectionData; }
             set {
                 // Blanks ConfigStr before assigning, so only one of the two connection settings
                 // is set at a time.
                 fParent.ConfigStr = "";
                 fParent.ConnectionData = value;
             }
         }
        
         public String ConfigStr {
             get { return fParent.ConfigStr; }
             set {
                 // Blanks ConnectionData first, the mirror of the ConnectionData setter.
                 fParent.ConnectionData = "";
                 fParent.ConfigStr = value;
             }
         }

         public MessLog Mess {
             get { return fParent.Mess; }
             set { fParent.Mess = value; }
         }

         public int cmdTimeOut {
             get { return fParent.defTimeOut; }
             set { fParent.defTimeOut = value; }
         }

         // ersetzt alle @key durch '?' und liefert die extrahierten Keys in keys
         private static string ParseKeys(string select, ArrayList keys)
         {
             // Each key keeps its leading @, for example "@custId".
             keys.Clear();
             int p = -1;
             string key = String.Empty;
             while (true)
             {
                 try
                 {
                      p = select.IndexOf("@", p + 1);                     
                     if (p >= 0)
                     {
                        int i = p + 1;
                        while (i < select.Length)
                        {
                            // A key runs on after @ over letters, digits and underscore, and stops
                            // at the first other character or at the end of the text.
                            if (select[i] < 'A' && !(select[i] >= '0' && select[i] <= '9'))
                                break;
                            else if (select[i] > 'z')
                                break;
                            else if (select[i] != '_' && !(select[i] <= 'Z' || select[i] >= 'a'))
                                break;
                            i++;
                        }
                        key = select.Substring(p, i - p);
                        keys.Add(key);
                    }
                    else
                        break;
                     
                 } catch
                 {
                     break;
                 }
             }
             // Keys are replaced longest first, so with "@id" and "@idx" the longer "@idx" becomes
             // "?" before "@id" could turn it into "?x".
             string ret = select;
             try {
                 ArrayList len = new ArrayList(keys);
                 int maxlen, maxind;
                 while (len.Count > 0) {
                     maxind = 0;
                     maxlen = 0;
                     for (int i = 0; i < len.Count; i++) {
                         int l = len[i].ToString().Length;
                         if (l > maxlen) {
                             maxlen = l;
                             maxind = i;
                         }
                     }
                     ret = ret.Replace(len[maxind].ToString(), "?");
                     len.RemoveAt(maxind);
                 }
             }
             catch { }

             // Keys are lower-cased only after the replacement, because Replace must match the
             // original spelling in the text.
             for (int j = 0; j < keys.Count; j++)
                 keys[j] = keys[j].ToString().ToLower();
             return ret;
         }

         public static int CountChars(string ch, string s)
         {
             // Counts occurrences from the length difference, for example ":" in "12:30:00" gives
             // 2.
             return s.Length - s.Replace(ch, string.Empty).Length;
        }
    }
}
