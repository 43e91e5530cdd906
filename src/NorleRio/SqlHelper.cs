/*
 * Builds SQL text by collecting column and value pairs in index-aligned lists and rendering them
 * as an UPDATE SET list, an INSERT column and value list, or a WHERE clause joined with and. Each
 * value is kept as text, or as an ArrayList for IN lists, together with a quoted flag. Quoted or
 * empty values are wrapped in single quotes at build time, with embedded quotes doubled. Unquoted
 * ones, such as numbers, null, server functions and bind names, are emitted as they are. When
 * built with a table and an open connection, Reset loads schema limits so that added values are
 * truncated or capped before they are stored, and the chosen database type drives bracketing, date
 * literals and key queries.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace NorleRio
{
    public class SqlHelper
    {
        /// <summary>
        /// Selects the SQL dialect; an instance starts as SqlServer unless a constructor or
        /// SetDataType changes it.
        /// </summary>
        public enum dbType { SqlServer, Oracle, Access, DBF, Firebird }

        /// <summary>
        /// ColumnList, ValueList and QuotedList are kept index-aligned: every Add appends to all
        /// three and Remove deletes the same index from each. CompareList may be shorter, and a
        /// missing entry means "=".
        /// </summary>
        private List<string> ColumnList = new List<string>();
        private List<Object> ValueList = new List<Object>();
        private List<bool> QuotedList = new List<bool>();
        private List<string> CompareList = new List<string>();

        /// <summary>
        /// FieldList and LengthList are parallel: lower-cased names of character columns and their
        /// octet lengths, filled by Reset and read by CheckVals.
        /// </summary>
        private List<string> FieldList = new List<string>();
        private List<int> LengthList = new List<int>();

        /// <summary>
        /// Maps a lower-cased numeric column name to the digits allowed left of the decimal point
        /// (precision minus scale), or to -1 for integer columns.
        /// </summary>
        private Dictionary<string, int> DecimalDict = new Dictionary<string, int>();

        private SqlHelper.dbType DataSource = SqlHelper.dbType.SqlServer;

        /// <summary>
        /// Optional sink for exception messages; Log does nothing while it is null.
        /// </summary>
        public MessLog mess = null;

        /// <summary>
        /// When true, Add appends a column even if it is already present, so one column can carry
        /// two comparisons. Clear(true) and SetCompare turn it on, and Clear() turns it off.
        /// </summary>
        private bool inWhere = false;

        public SqlHelper()
        {
        }

        public SqlHelper(SqlHelper.dbType typ)
        {
            DataSource = typ;
        }

        /// <summary>
        /// Loads schema limits for tableName; the data source stays SqlServer.
        /// </summary>
        public SqlHelper(string tableName, SqlConn conn)
        {
            Reset(tableName, conn);
        }

        /// <summary>
        /// Refreshes only the length and digit limits; the columns and values already added are
        /// left untouched. Nothing happens unless conn is non-null and its connection is open.
        /// </summary>
        public void Reset(string tableName, SqlConn conn)
        {
            if(conn != null)
            {
                if(conn.dbConnection.State == ConnectionState.Open)
                {
                    FieldList.Clear();
                    LengthList.Clear();
                    DecimalDict.Clear();

                    DataTable dt = conn.GetSchema(tableName);

                    foreach(DataRow dr in dt.Rows)
                    {
                        // A failure on one schema row is logged and the remaining rows are still
                        // read; Dictionary.Add throws on a repeated name, for example.
                        try
                        {
                            int iLen = 0;
                            // A positive CHARACTER_OCTET_LENGTH marks a text column with a length
                            // cap; any other row is checked for decimal or integer type.
                            if (dr.ifetch("CHARACTER_OCTET_LENGTH", out iLen) && iLen > 0)
                            {
                                FieldList.Add(dr.sfetch("COLUMN_NAME").ToLower());
                                LengthList.Add(iLen);
                            }
                            else
                            {
                                // Example: a decimal column with precision 10 and scale 2 stores
                                // 8. Integer columns store -1, so CheckVals tests whether the
                                // value fits an Int32 instead.
                                if (dr.fetch("COLUMN_DATA_TYPE") == "decimal")
                                    DecimalDict.Add(dr.sfetch("COLUMN_NAME").ToLower(), (dr.ifetch("NUMERIC_PRECISION") - dr.ifetch("NUMERIC_SCALE")));
                                else if(dr.fetch("COLUMN_DATA_TYPE") == "integer")
                                    DecimalDict.Add(dr.sfetch("COLUMN_NAME").ToLower(), -1);
                            }
                        }
                        catch (Exception e)
                        {
                            Log("Exception! - Reset " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True once at least one column has been added.
        /// </summary>
        public bool AnyQuery()
        {
            return (ColumnList.Count > 0);
        }

        public bool Empty()
        {
            return Empty(String.Empty);
        }

        /// <summary>
        /// Returns true when no column holds a meaningful value, and also when there are no
        /// columns. Entries whose text is "null" are skipped, and the loop stops at the first value
        /// that is non-zero, non-empty, not DateTime.MinValue and not equal to empDate. Values
        /// added through the Add overloads are stored as text and reach the default branch, so only
        /// "", "0" or empDate count as empty for them.
        /// </summary>
        public bool Empty(string empDate)
        {
            bool bRet = true;
            for (int i = 0; i < ColumnList.Count; i++)
            {
                if (ValueList[i].ToString().ToLower() != "null")
                {
                    switch (Type.GetTypeCode(ValueList[i].GetType()))
                    {
                        // The typed branches apply to values that are not strings, such as those
                        // loaded through Clear(fields, values, quotes).
                        case TypeCode.DateTime:
                            bRet = ((DateTime)ValueList[i] == DateTime.MinValue);
                            break;

                        case TypeCode.Int32:
                            bRet = ((int)ValueList[i] == 0);
                            break;

                        case TypeCode.Double:
                            bRet = ((double)ValueList[i] == 0.0);
                            break;

                        // A decimal is tested by its text, so 0m counts as empty but 0.00m, which
                        // prints as "0.00", does not.
                        case TypeCode.Decimal:
                        default:
                            bRet = ((string.IsNullOrEmpty(ValueList[i].ToString()) || (ValueList[i].ToString() == "0")) || (ValueList[i].ToString() == empDate));
                            break;
                    }
                    if (!bRet)
                        break;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Lower-cases and brackets the name the same way Add does, so lookups match stored names.
        /// Returns -1 when the column is absent, or the first match when inWhere has allowed
        /// repeats.
        /// </summary>
        public int FindIndex(string colName)
        {
            return (ColumnList.IndexOf(CheckCols(colName.ToLower())));
        }

        public string FindValue(string colName)
        {
            int ndx = FindIndex(colName);
            // Returns "" for an absent column; the cast expects the text stored by the scalar Add
            // overloads.
            return (ndx == -1) ? "" : (string)ValueList[ndx];
        }

        /// <summary>
        /// Removes the first entry for the column from each parallel list, and from CompareList
        /// only when that list reaches the index. Unknown names are ignored.
        /// </summary>
        public void Remove(string colName)
        {
            int ndx = FindIndex(colName);

            if(ndx != -1)
            {
                ColumnList.RemoveAt(ndx);
                ValueList.RemoveAt(ndx);
                QuotedList.RemoveAt(ndx);
                if (ndx < CompareList.Count)
                    CompareList.RemoveAt(ndx);
            }
        }

        /// <summary>
        /// Appends a new entry unless the column exists and inWhere is off. In that case the
        /// existing index is returned and the new value is dropped; Change replaces a value
        /// instead.
        /// </summary>
        public int Add(string colName, string value, bool quotes)
        {
            int ndx = FindIndex(colName);

            // inWhere indicates that the same column could appear multiple times 
            // with different comparisions BETWEEN < x AND > y 
            if ((ndx == -1) || inWhere)
            {
                string strValue = null;
                if (value != null)
                {
                    strValue = value.Trim();
                    // An empty unquoted value becomes the literal null, while an empty quoted
                    // value stays empty and renders as ''. A null value always becomes unquoted
                    // null, so Add("x", null, true) renders x=null in SET and x is null in WHERE.
                    if ((strValue.Length == 0) && !quotes)
                        strValue = "null";
                }
                else
                {
                    strValue = "null";
                    quotes = false;
                }
                ColumnList.Add(CheckCols(colName.ToLower()));
                // The trimmed text may be truncated or capped by CheckVals against the limits
                // loaded by Reset.
                ValueList.Add(CheckVals(strValue, colName));
                QuotedList.Add(quotes);
                ndx = ColumnList.Count - 1;
            }
            return (ndx);
        }

        /// <summary>
        /// Uses the same null and empty handling as Add but overwrites the first matching entry in
        /// place, including its quoted flag. It falls back to Add when the column is absent and
        /// leaves CompareList alone.
        /// </summary>
        public int Change(string colName, string value, bool quotes)
        {
            int ndx = FindIndex(colName);

            if (ndx == -1)
                ndx = Add(colName, value, quotes);
            else
            {
                string strValue = null;
                if (value != null)
                {
                    strValue = value.Trim();
                    if ((strValue.Length == 0) && !quotes)
                        strValue = "null";
                }
                else
                {
                    quotes = false;
                    strValue = "null";
                }
                ValueList[ndx] = CheckVals(strValue, colName);
                QuotedList[ndx] = quotes;
            }
            return (ndx);
        }

        /// <summary>
        /// Accumulates into an existing column: the stored text is parsed as an invariant double
        /// and the sum is stored back as text, so "1.5" plus 2 gives "3.5". The sum bypasses
        /// CheckVals and keeps the old quoted flag.
        /// </summary>
        public int AddAmount(string colName, double value)
        {
            int ndx = FindIndex(colName);

            if (ndx == -1)
                ndx = Add(colName, value);
            else
                ValueList[ndx] = (Convert.ToDouble(ValueList[ndx], CultureInfo.InvariantCulture) + value).ToString(CultureInfo.InvariantCulture);
            return (ndx);
        }

        /// <summary>
        /// Integer version: a stored "3" plus 4 stores "7".
        /// </summary>
        public int AddAmount(string colName, int value)
        {
            int ndx = FindIndex(colName);

            if (ndx == -1)
                ndx = Add(colName, value);
            else
                ValueList[ndx] = (Convert.ToInt32(ValueList[ndx]) + value).ToString();
            return (ndx);
        }

        public int Change(string colName, string value)
        {
            return Change(colName, value, true);
        }

        public int Change(string colName, int i)
        {
            return Change(colName, i.ToString(), false);
        }


        /// <summary>
        /// For SqlServer only, wraps the listed reserved words in brackets, so "order" becomes
        /// "[order]". Matching is exact and case-sensitive, which is why callers pass a lower-cased
        /// name; other sources get the name unchanged.
        /// </summary>
        public string CheckCols(string colName)
        {
            if(this.DataSource == dbType.SqlServer)
            {
                var names = new string[]{ "order", "desc", "key", "user", "type", "option"};
                foreach(var n in names)
                    if (colName == n)
                        return "[" + colName + "]";
            }
            return colName;
        }

        private void Log(string m)
        {
            if (mess != null)
                mess.Flush(m);
        }

        /// <summary>
        /// Fits a value to the schema limits read by Reset. The literal null in any case, and
        /// columns with no recorded limit, pass through unchanged. Text is cut to the column
        /// length, and numbers that would overflow are replaced.
        /// </summary>
        public string CheckVals(string v, string colName)
        {
            string sRet = v;
            if(sRet.ToLower() != "null")
            {
                int ndx = FieldList.IndexOf(colName.ToLower());
                if(ndx >= 0)
                {
                    int iLen = sRet.Length;
                    try
                    {
                        // A value already wrapped in single quotes keeps both quotes: with a limit
                        // of 5, "'abcdefg'" (7 characters inside) becomes "'abcde'".
                        if (sRet.StartsWith("'") && sRet.EndsWith("'"))
                        {
                            iLen -= 2;
                            if (iLen > LengthList[ndx])
                                sRet = sRet.Substring(0, LengthList[ndx] + 1) + "'";
                        }
                        else if (iLen > LengthList[ndx])
                            sRet = sRet.Substring(0, LengthList[ndx]);
                    }
                    catch (Exception e)
                    {
                        Log("Exception! - CheckVals " + e.Message);
                    }
                }
                else // check to see if we overflow Decimal types
                {
                    int iPrecision = 0;
                    double dValue;
                    if(DecimalDict.TryGetValue(colName.ToLower(), out iPrecision))
                    {
                        v = v.Trim();
                        // For integer columns, a whole number outside the Int32 range, such as
                        // "3000000000", is replaced by "0".
                        if (iPrecision == -1)
                        {
                            try
                            {
                                var i = System.Convert.ToInt32(v);
                            }
                            catch (OverflowException)
                            {
                                sRet = "0";
                            }
                            catch { }    // not a whole number: a bind name, an expression, a fraction
                        }
                        else if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
                        {
                            // In exponent form, only an exponent written with an explicit plus
                            // sign is checked: "1.5E+9" against a limit of 8 has exponent 9 > 8
                            // and becomes "99999999".
                            int iElx = v.IndexOf('E');
                            if (iElx >= 0)
                            {
                                string sExp = v.Substring(iElx + 1);
                                if (sExp.Length > 0)
                                {
                                    if (sExp[0] == '+')
                                    {
                                        int iExp = 0;
                                        try
                                        {
                                            iExp = System.Convert.ToInt32(sExp.Substring(1));
                                        }
                                        catch { }
                                        if (iExp > iPrecision)
                                            sRet = new string('9', iPrecision);
                                    }
                                }
                            }
                            else
                            {
                                // Otherwise the characters before the point are counted, a leading
                                // minus sign included. With a limit of 8, "123456789.5" has its
                                // point at index 9 and becomes "99999999", while "12345678.9" is
                                // kept.
                                int idx = v.IndexOf('.');
                                if (idx < 0)
                                    idx = v.Length;
                                if (idx > iPrecision)
                                    sRet = new string('9', iPrecision);
                            }
                        }
                    }
                }
            }
            return sRet;
        }

        /// <summary>
        /// Empties every value list and turns inWhere off; the schema limits and the data source
        /// remain for the next statement.
        /// </summary>
        public void Clear()
        {
            ColumnList.Clear();
            ValueList.Clear();
            QuotedList.Clear();
            CompareList.Clear();
            inWhere = false;
        }

        /// <summary>
        /// Clear(true) starts a WHERE clause in which one column may be added more than once.
        /// </summary>
        public void Clear(bool where)
        {
            Clear();
            inWhere = where;
        }

        /// <summary>
        /// Replaces the contents with caller-supplied parallel lists, such as those from
        /// GetValueList and GetQuoteList. Names are used as given, without lower-casing, bracketing
        /// or CheckVals. The lists need equal lengths because the build methods index QuotedList by
        /// column position.
        /// </summary>
        public void Clear(ArrayList fields, ArrayList values, ArrayList quotes)
        {
            Clear();

            ColumnList.AddRange((string[])fields.ToArray(typeof(string)));
            ValueList.AddRange((object[])values.ToArray(typeof(object)));
            QuotedList.AddRange((bool[])quotes.ToArray(typeof(bool)));
        }

        /// <summary>
        /// Text values default to quoted.
        /// </summary>
        public int Add(string colName, string value)
        {
            return (Add(colName, value, true));
        }

        /// <summary>
        /// Numbers are stored unquoted so they render as bare literals.
        /// </summary>
        public int Add(string colName, int i)
        {
            return (Add(colName, i.ToString(), false));
        }

        /// <summary>
        /// Invariant culture keeps the decimal separator as ".", so 2.5 is stored as "2.5" under
        /// any locale.
        /// </summary>
        public int Add(string colName, double f)
        {
            return (Add(colName, f.ToString(CultureInfo.InvariantCulture), false));
        }

        public int Add(string colName, Int64 i64)
        {
            return (Add(colName, i64.ToString(), false));
        }

        /// <summary>
        /// A bool is stored as an unquoted 1 or 0.
        /// </summary>
        public int Add(string colName, bool b)
        {
            if (b)
                return (Add(colName, 1));
            else
                return (Add(colName, 0));
        }

        /// <summary>
        /// The AddnotEmtpy overloads add only non-empty values and return -1 when they skip.
        /// </summary>
        public int AddnotEmtpy(string colName, double value)
        {
            int ndx = -1;
            if (value != 0.0)
                ndx = Add(colName, value);
            return ndx;
        }

        public int AddnotEmtpy(string colName, int value)
        {
            int ndx = -1;
            if (value != 0)
                ndx = Add(colName, value);
            return ndx;
		}

        /// <summary>
        /// Null or "" is skipped; whitespace-only text is added, then trimmed, and renders as ''.
        /// </summary>
        public int AddnotEmtpy(string colName, string value)
        {
            int ndx = -1;
            if (!String.IsNullOrEmpty(value))
                ndx = Add(colName, value);
            return ndx;
        }

        /// <summary>
        /// DateTime.MinValue is skipped.
        /// </summary>
        public int AddnotEmtpy(string colName, DateTime value)
        {
            int ndx = -1;
            if (value != DateTime.MinValue)
                ndx = Add(colName, value);
            return ndx;
        }

        /// <summary>
        /// Adds the column only when stmt has no current data or its fetched value for the same
        /// column differs, so an UPDATE built afterwards touches only changed columns. Returns -1
        /// when nothing is added.
        /// </summary>
        public int AddDiff(string colName, double value, SqlStmt stmt)
        {
            int ndx = -1;
            if (!stmt.hasData())
                ndx = Add(colName, value);
            else
            {
                // The double comparison is exact, so 0.1 + 0.2 against a stored 0.3 counts as a
                // change.
                if (value != stmt.dfetch(colName))
                    ndx = Add(colName, value);
            }
            return ndx;
        }

        public int AddDiff(string colName, int value, SqlStmt stmt)
        {
            int ndx = -1;
            if (!stmt.hasData())
                ndx = Add(colName, value);
            else
            {
                if (value != stmt.ifetch(colName))
                    ndx = Add(colName, value);
            }
            return ndx;
        }

        public int AddDiff(string colName, string value, SqlStmt stmt)
        {
            int ndx = -1;
            if (!stmt.hasData())
                ndx = Add(colName, value);
            else
            {
                // The string comparison is ordinal and case-sensitive.
                if (value != stmt.fetch(colName))
                    ndx = Add(colName, value);
            }
            return ndx;
		}

		public int AddDiff(string colName, DateTime value, SqlStmt stmt)
		{
			int ndx = -1;
			if (!stmt.hasData())
				ndx = Add(colName, value);
			else
			{
				if (value != stmt.dtfetch(colName))
					ndx = Add(colName, value);
			}
			return ndx;
        }

        /// <summary>
        /// Stores the database's current-time function unquoted, so the server clock supplies the
        /// value; SqlServer gets GETDATE(), for example.
        /// </summary>
        public int AddNow(string colName)
        {
            string strTimestamp = "";
            switch (DataSource)
            {
                case dbType.SqlServer:
                    strTimestamp = "GETDATE()";
                    break;
                case dbType.Oracle:
                    strTimestamp = "SYSDATE";
                    break;
                case dbType.Access:
                    strTimestamp = "GETTIME()";
                    break;
                case dbType.DBF:
                    strTimestamp = "DATETIME()";
                    break;
                case dbType.Firebird:
                    strTimestamp = "current_timestamp";
                    break;
                default:
                    strTimestamp = "NOW()";
                    break;
            }
            return (Add(colName, strTimestamp, false));
        }

        /// <summary>
        /// DateTime.MinValue becomes null. Oracle gets a to_date call through the format overload,
        /// DBF a {^yyyy-MM-dd} literal with the time dropped, and other sources a quoted yyyy-MM-dd
        /// HH:mm:ss string.
        /// </summary>
        public int Add(string colName, DateTime dt)
        {
            if (dt == DateTime.MinValue)
                return (Add(colName, "null", false));
            else if (DataSource == dbType.Oracle)
                return (Add(colName, dt.ToString("yyyy-MM-dd HH:mm:ss"), "YYYY-MM-DD HH24:MI:SS"));
            else if (DataSource == dbType.DBF)
                return (Add(colName, "{^" + dt.ToString("yyyy-MM-dd") + "}", false));
            else
                return (Add(colName, dt.ToString("yyyy-MM-dd HH:mm:ss")));
        }

        /// <summary>
        /// For Oracle, wraps the text in an unquoted to_date call with the given format; other
        /// sources store the text as a quoted string and ignore the format.
        /// </summary>
        public int Add(string colName, string dt, string format)
        {
            if (DataSource == dbType.Oracle)
                return (Add(colName, "to_date('" + dt + "','" + format + "')", false));
            else
                return (Add(colName, dt));
        }

        /// <summary>
        /// Binary data becomes an unquoted literal: 0x followed by the text from
        /// myConvert.ByteArrayToString. A null array, or an exception during conversion, stores
        /// null.
        /// </summary>
        public int Add(string colName, byte[] bt)
        {
            string ValueStr = "null";
            try
            {
                if (bt != null)
                    ValueStr = "0x" + myConvert.ByteArrayToString(bt);
            }
            catch
            {
                ValueStr = "null";
            }

            return (Add(colName, ValueStr, false));
        }

        /// <summary>
        /// The collection overloads copy their items into an ArrayList, which BuildWhere renders as
        /// an IN list.
        /// </summary>
        public int Add(string colName, HashSet<string> items, bool quotes)
        {
            return (Add(colName, new ArrayList(items.ToArray()), quotes));
        }

        public int Add(string colName, HashSet<int> items)
        {
            return (Add(colName, new ArrayList(items.ToArray()), false));
        }

        public int Add(string colName, List<int> items)
        {
            return (Add(colName, new ArrayList(items), false));
        }

        public int Add(string colName, List<string> items, bool quotes)
        {
            return (Add(colName, new ArrayList(items), quotes));
        }

        /// <summary>
        /// Stores the ArrayList itself rather than text, and skips CheckVals. Unlike the string
        /// Add, it never appends a repeated column, even with inWhere set. When called directly,
        /// the caller's list object is kept, so later changes to it appear in the built clause.
        /// </summary>
        public int Add(string colName, ArrayList items, bool quotes)
        {
            int ndx = FindIndex(colName);

            if (ndx == -1)
            {
                ColumnList.Add(CheckCols(colName.ToLower()));
                ValueList.Add(items);
                QuotedList.Add(quotes);
                ndx = ColumnList.Count - 1;
            }
            return (ndx);
        }

        /// <summary>
        /// Sets the operator for entry ndx, padding CompareList with "=" up to that index, and
        /// turns on inWhere. For example, SetCompare(Add("qty", 5), "&gt;") yields qty&gt;5. An
        /// index at or past the column count is ignored.
        /// </summary>
        public void SetCompare(int ndx, string Compare)
        {
            if (ndx < ColumnList.Count)
            {
                inWhere = true;
                while (CompareList.Count <= ndx)
                    CompareList.Add("=");
                CompareList[ndx] = Compare;
            }
        }

        public int Add(string colName, ArrayList items)
        {
            return (Add(colName, items, true));
        }

        /// <summary>
        /// Same as Add(colName, o): null and unsupported values are stored as null.
        /// </summary>
        public int SafeAdd(string colName, Object o)
        {
            return Add(colName, o);
        }

        public int Add(string colName, Object o)
        {
            return Add(colName, o, false);
        }

        /// <summary>
        /// Dispatches on the runtime type to the typed overloads. Other value types, such as long
        /// or decimal, are stored unquoted as invariant text. Null, DBNull, other reference types
        /// and value types that Convert cannot format store an unquoted null, or return -1 without
        /// adding when NoNulls is set.
        /// </summary>
        public int Add(string colName, Object o, bool NoNulls)
        {
            int ret;
            if ((o != null) && !(o is DBNull))
            {
                if (o is string)
                    ret = Add(colName, (string)o);
                else if (o is DateTime)
                    ret = Add(colName, (DateTime)o);
                else if (o is int)
                    ret = Add(colName, (int)o);
                else if (o is double)
                    ret = Add(colName, (double)o);
                else if (o is bool)
                    ret = Add(colName, (bool)o);
                else if (o is byte[])
                    ret = Add(colName, (byte[])o);
                else if (o.GetType().IsValueType)
                {
                    try
                    {
                        ret = Add(colName, Convert.ToString(o, CultureInfo.InvariantCulture), false);
                    }
                    catch
                    {
                        if (!NoNulls)
                            ret = Add(colName, "null", false);
                        else
                            ret = -1;
                    }
                }
                else if (!NoNulls)
                    ret = Add(colName, "null", false);
                else
                    ret = -1;
            }
            else if (!NoNulls)
                ret = Add(colName, "null", false);
            else
                ret = -1;
            return ret;
        }

        public int Add(string colName, DataRow dr, string dn)
        {
            return Add(colName, dr, dn, false);
        }

        /// <summary>
        /// Reads column dn of the row through ofetch and adds it. A null result adds nothing and
        /// returns -1, even when NoNulls is false.
        /// </summary>
        public int Add(string colName, DataRow dr, string dn, bool NoNulls)
        {
            int ret = -1;
            object o = dr.ofetch(dn);

            if (o != null)
                ret = Add(colName, o, NoNulls);

            return ret;
        }

        /// <summary>
        /// Returns new lists over the same items, in the shape Clear(fields, values, quotes)
        /// accepts.
        /// </summary>
        public ArrayList GetValueList()
        {
            return new ArrayList(ValueList.ToArray());
        }

        public ArrayList GetQuoteList()
        {
            return new ArrayList(QuotedList.ToArray());
        }

        public void SetDataType(dbType typ)
        {
            DataSource = typ;
        }

        /// <summary>
        /// Builds a query for the last generated key. Oracle reads currval of a sequence named
        /// after the table; every other source uses the SQL Server IDENT_CURRENT function. Names
        /// are inserted without quoting.
        /// </summary>
        public string LastAutoInc(string field, string tablename)
        {
            string Command;

            switch (DataSource)
            {
                case dbType.Oracle:
                    Command = string.Format("select {0}.currval as {1} from dual", tablename, field);
                    break;
                default:
                    Command = string.Format("SELECT IDENT_CURRENT('{0}') as {1}", tablename, field);
                    break;
            }

            return Command;
        }

        /// <summary>
        /// SQL Server sequence syntax; the result column carries the sequence's own name.
        /// </summary>
        public static string NextSequence(string seqName)
        {
            return string.Format("SELECT NEXT VALUE FOR {0} AS {0}", seqName);
        }

        /// <summary>
        /// Reads the current value from the SQL Server catalog, matching the sequence name as a
        /// literal and aliasing the column with the same name.
        /// </summary>
        public static string CurrentSequence(string seqName)
        {
            return string.Format("SELECT current_value AS {0} FROM sys.sequences WHERE name = '{0}'", seqName);
        }

        /// <summary>
        /// Like LastAutoInc, except that the Oracle sequence is named tablename_id_seq.
        /// </summary>
        public string LastAutoIncId(string field, string tablename)
        {
            string Command;

            switch (DataSource)
            {
                case dbType.Oracle:
                    Command = string.Format("select {0}_id_seq.currval as {1} from dual", tablename, field);
                    break;
                default:
                    Command = string.Format("SELECT IDENT_CURRENT('{0}') as {1}", tablename, field);
                    break;
            }

            return Command;
        }

        public static string timeStamp(DateTime date)
        {
            return timeStamp(date, false);
        }

        /// <summary>
        /// Produces an ODBC timestamp escape {ts '...'}, with milliseconds appended as .fff when
        /// incMs is set.
        /// </summary>
        public static string timeStamp(DateTime date, bool incMs)
        {
            return ("{ts '" + date.ToString("yyyy-MM-dd HH:mm:ss" + (incMs ? ".fff" : "")) + "'}");
        }

        /// <summary>
        /// Oracle gets a to_date call; every other type gets the ODBC escape without milliseconds.
        /// </summary>
        public static string timeStamp(DateTime date, dbType dbtype)
        {
            if (dbtype == dbType.Oracle)
                return (string.Format("to_date('{0}', 'YYYY-MM-DD HH24:MI:SS')", date.ToString("yyyy-MM-dd HH:mm:ss")));
            else
                return (timeStamp(date));
        }

        public static string CreateUnion(string tableName1, string tableName2, string whereClause1, string whereClause2, string orderBy, SqlConn conn)
        {
            return CreateUnion(tableName1, tableName2, whereClause1, whereClause2, orderBy, conn, 0);
        }

        /// <summary>
        /// Builds a UNION of two tables whose columns differ, so both SELECT lists line up. The
        /// first table's columns come first; a shared column sits at the same position on both
        /// sides, and a column found on one side only is padded with null on the other. A
        /// TableNumber of 0 or 1 tells the rows apart. Returns "" when conn is null or cannot
        /// connect.
        /// </summary>
        public static string CreateUnion(string tableName1, string tableName2, string whereClause1, string whereClause2, string orderBy, SqlConn conn, int top)
        {
            string cmd = string.Empty;
            if (conn != null)
            {
                if (!conn.Connected())
                    conn.dbConnect();

                if (conn.Connected())
                {
                    string fieldList1 = "select ";
                    string fieldList2 = "select ";

                    List<string> fields1 = new List<string>(conn.FieldList(tableName1));
                    List<string> fields2 = new List<string>(conn.FieldList(tableName2));

                    // Example: tables (a,b) and (b,c) give "select a,b,null as c,0 as TableNumber"
                    // and "select null,b,c,1 as TableNumber".
                    foreach (string f in fields1)
                    {
                        fieldList1 += f + ",";
                        if (fields2.Contains(f))
                        {
                            fieldList2 += f + ",";
                            // Removing a matched name leaves fields2 holding only the second
                            // table's own columns for the next loop.
                            fields2.Remove(f);
                        }
                        else
                            fieldList2 += "null,";
                    }
                    foreach (string f in fields2)
                    {
                        fieldList2 += f + ",";
                        fieldList1 += "null as " + f + ",";
                    }
                    fieldList1 += "0 as TableNumber";
                    fieldList2 += "1 as TableNumber";

                    // The where clauses are appended as given, so callers include the WHERE
                    // keyword. UNION drops duplicate rows, but TableNumber keeps rows from
                    // different tables distinct.
                    cmd = fieldList1 + " from " + tableName1 + " with (nolock) " + whereClause1 + " union " + fieldList2 + " from " + tableName2 + " with (nolock) " + whereClause2;

                    // top wraps the union in a derived table aliased ur. orderBy is appended
                    // afterwards, so it applies to the whole result.
                    if (top > 0)
                    {
                        cmd = "select top " + top.ToString() + " * from (" + cmd + ") ur";
                    }

                    cmd += " " + orderBy;
                }
            }
            return cmd;
        }

        /// <summary>
        /// For SqlServer, breaks a CRLF out of a quoted literal by closing the quote and
        /// concatenating char(13)+char(10). "a\r\nb" inside quotes thus becomes
        /// 'a'+char(13)+char(10)+'b'.
        /// </summary>
        public string FixCRLF(string Value)
        {
            if (DataSource == dbType.SqlServer)
                Value = Value.Replace("\r\n", "'+char(13)+char(10)+'");
            return Value;
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted literal, so it's becomes it''s.
        /// </summary>
        public static string FixUp(string Value)
        {
            Value = Value.Replace("'", "''");
            return Value;
        }

        /// <summary>
        /// Quotes are doubled first so that the quotes inserted by the CRLF replacement are not
        /// doubled as well.
        /// </summary>
        public string FixUpEx(string Value)
        {
            Value = Value.Replace("'", "''");
            if (DataSource == dbType.SqlServer)
                Value = Value.Replace("\r\n", "'+char(13)+char(10)+'");
            return Value;
        }

        /// <summary>
        /// Brackets only names that contain a space; reserved words already bracketed by CheckCols
        /// have no space, so they are not bracketed twice.
        /// </summary>
        private string FieldFixUp(string Field)
        {
            // If the field has a space in it, we need to quote it for sql to work !

            if (Field.IndexOf(' ') >= 0)
                Field = '[' + Field + ']';

            return Field;
        }

        public string BuildCmd(string table, string suffix)
        {
            return (BuildCmd(table, false, suffix, false));
        }

        public string BuildCmd(string table, bool insert, string suffix)
        {
            return (BuildCmd(table, insert, suffix, false));
        }

        /// <summary>
        /// An insert renders INSERT INTO table (...) VALUES (...) and ignores suffix and rowLock.
        /// Otherwise it renders an UPDATE with an optional SQL Server rowlock hint, followed by
        /// suffix, typically a WHERE clause from a second instance.
        /// </summary>
        public string BuildCmd(string table, bool insert, string suffix, bool rowLock)
        {
            string cmd;

            if (insert)
                cmd = BuildInsert("INSERT INTO " + table);
            else
                cmd = BuildUpdate("UPDATE " + table + (rowLock ? " with (rowlock)" : ""), suffix);
            return (cmd);
        }

        public string BuildCmd(string table, bool insert)
        {
            return (BuildCmd(table, insert, "", false));
        }

        /// <summary>
        /// Renders col=value pairs in the order added; quoted or empty values are escaped with
        /// FixUpEx and put in single quotes. For example, a quoted name of it's and an unquoted qty
        /// of 5 give "prefix SET name='it''s',qty=5".
        /// </summary>
        public string BuildUpdate(string prefix, string suffix)
        {
            StringBuilder Command = new StringBuilder(prefix + " SET ");

            for (int i = 0; i < ColumnList.Count; i++)
            {
                if (i != 0)
                    Command.Append(",");

                Command.Append(FieldFixUp(ColumnList[i]) + "=");

                string Value = ValueList[i].ToString();
                if (QuotedList[i] || (Value.Length == 0))
                    Command.Append("'" + FixUpEx(Value) + "'");
                else
                    Command.Append(Value);
            }

            if (suffix.Length > 0)
                Command.Append(" " + suffix);

            return (Command.ToString());
        }

        public string BuildUpdate(string prefix)
        {
            return (BuildUpdate(prefix, ""));
        }

        /// <summary>
        /// Renders the column list, then the values in the same order. mid is the keyword between
        /// them (VALUES by default), and suffix follows the closing parenthesis with no space.
        /// </summary>
        public string BuildInsert(string prefix, string mid, string suffix)
        {
            StringBuilder Command = new StringBuilder(prefix + " (");

            for (int i = 0; i < ColumnList.Count; i++)
            {
                if (i != 0)
                    Command.Append(",");
                Command.Append(FieldFixUp(ColumnList[i]));
            }

            Command.Append(") " + mid + " (");

            for (int i = 0; i < ValueList.Count; i++)
            {
                if (i != 0)
                    Command.Append(",");

                string Value = (string)ValueList[i];
                if (QuotedList[i] || (Value.Length == 0))
                    Command.Append("'" + FixUpEx(Value) + "'");
                else
                    Command.Append(Value);
            }

            Command.Append(")" + suffix);

            return (Command.ToString());
        }

        public string BuildInsert(string prefix, string mid)
        {
            return (BuildInsert(prefix, mid, ""));
        }

        public string BuildInsert(string prefix)
        {
            return (BuildInsert(prefix, "VALUES", ""));
        }

        /// <summary>
        /// Joins the conditions with and. ArrayList values become IN lists, with int items as
        /// numbers and other items cast to text and quoted per the column's flag, such as id in
        /// (1,2,3). Scalar values use the CompareList operator, or "=" by default.
        /// </summary>
        public string BuildWhere(string prefix, string suffix)
        {
            StringBuilder Command = new StringBuilder("");
            if (prefix.Length > 0)
                Command.Append(prefix + " ");

            for (int i = 0; i < ColumnList.Count; i++)
            {
                if (i != 0)
                    Command.Append(" and ");

                if (ValueList[i] is ArrayList)
                {
                    ArrayList list = (ArrayList)ValueList[i];

                    string valueList = "";
                    string Value;
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (list[j] is int)
                            Value = ((int)list[j]).ToString();
                        else
                            Value = (string)list[j];

                        if (QuotedList[i] || (Value.Length == 0))
                            Value = "'" + FixUpEx(Value) + "'";
                        if (j > 0)
                            valueList += ",";
                        valueList += Value;
                    }
                    Command.Append(FieldFixUp(ColumnList[i]) + " in (" + valueList + ")");
                }
                else
                {
                    string compare;
                    if (i < CompareList.Count)
                        compare = CompareList[i];
                    else
                        compare = "=";

                    string Value = (string)ValueList[i];
                    if (compare == "=")
                    {
                        // An "=" against an unquoted null becomes " is ", giving x is null; a
                        // quoted "null" stays x='null'.
                        if ((Value.ToLower() == "null") && !QuotedList[i])
                            compare = " is ";
                    }

                    Command.Append(FieldFixUp(ColumnList[i]) + compare);
                    if (QuotedList[i] || (Value.Length == 0))
                        Command.Append("'" + FixUpEx(Value) + "'");
                    else
                        Command.Append(Value);
                }
            }

            if (suffix.Length > 0)
                Command.Append(" " + suffix);

            return (Command.ToString());
        }

        public string BuildWhere()
        {
            return (BuildWhere("", ""));
        }

        public string BuildWhere(string prefix)
        {
            return (BuildWhere(prefix, ""));
        }

        /// <summary>
        /// Adds up the rendered length of the values: each value's length plus 2 for quotes when
        /// quoted or empty. A quoted "abc" and an unquoted 12 give 5 + 2 = 7.
        /// </summary>
        public int DataSize()
        {
            int size = 0;

            for (int i = 0; i < ValueList.Count; i++)
            {
                int DataLength = ((string)ValueList[i]).Length;

                if (QuotedList[i] || (DataLength == 0))
                    DataLength += 2;

                size += DataLength;
            }

            return (size);
        }

        /// <summary>
        /// Renders only the values, separated by ", ", with the same quoting as BuildInsert.
        /// </summary>
        public string BuildValues()
        {
            string Command = "";

            for (int i = 0; i < ValueList.Count; i++)
            {
                if (i != 0)
                    Command += ", ";

                string Value = (string)ValueList[i];
                if (QuotedList[i] || (Value.Length == 0))
                    Command = Command + "'" + FixUpEx(Value) + "'";
                else
                    Command += (Value);

            }

            return (Command);
        }

        /// <summary>
        /// Returns this instance's columns whose text differs from the same column in qcmp, or that
        /// qcmp lacks; with qcmp null, every column is returned. Columns found only in qcmp are not
        /// reported, and comparison is exact and case-sensitive.
        /// </summary>
        public string[] Compare(SqlHelper qcmp)
        {
            List<string> columns = new List<string>();

            for (int i = 0; i < ColumnList.Count; i++)
            {
                bool differ = true;
                if (qcmp != null)
                {
                    int ndx = qcmp.FindIndex(ColumnList[i]);
                    if (ndx >= 0)
                        differ = (((string)qcmp.ValueList[ndx]) != ((string)ValueList[i]));
                }
                if (differ)
                    columns.Add(ColumnList[i]);
            }

            return (columns.ToArray());

        }
    }

    /// <summary>
    /// Pairs a bound parameter with a column: the value is registered on stmt under bindName, and
    /// the column stores bindName unquoted. The built SQL therefore refers to the parameter instead
    /// of embedding the value.
    /// </summary>
    public static class SqlStmtExt
    {
        public static int Add(this SqlStmt stmt, SqlHelper query, string colName, string bindName, Object value)
        {
            stmt.Add(bindName, value);
            return (query.Add(colName, bindName, false));
        }

        public static int Add(this SqlStmt stmt, SqlHelper query, string colName, Object value)
        {
            // The bind name defaults to "@" followed by the column name, such as @qty.
            return Add(stmt, query, colName, "@" + colName, value);
        }
    }

    /// <summary>
    /// Builds SQL Server DDL and utility statements. A table name containing a dot is used as
    /// given; otherwise it is wrapped in brackets.
    /// </summary>
    public static class SqlCommands
    {
        public static string CreateIndex(string name, string table, string fields)
        {
            string cmd = "CREATE INDEX [" + name + "] ON ";
            if (table.Contains("."))
                cmd += table;
            else
                cmd += "[" + table + "]";
            cmd += " (" + fields + ")";
            return (cmd);
        }

        public static string DropIndex(string name, string table)
        {
            string cmd = "DROP INDEX ";
            if (table.Contains("."))
                cmd += table;
            else
                cmd += "[" + table + "]";
            // Uses the table.[index] form of DROP INDEX.
            cmd += ".[" + name + "]";
            return (cmd);
        }

        /// <summary>
        /// Alter selects ALTER COLUMN, otherwise ADD. colDesc is appended as given, such as
        /// "varchar(20) null".
        /// </summary>
        private static string ModifyColumn(string table, string column, string colDesc, bool Alter)
        {
            string cmd = "ALTER TABLE ";
            if (table.Contains("."))
                cmd += table;
            else
                cmd += "[" + table + "]";
            if (Alter)
                cmd += " ALTER COLUMN ";
            else
                cmd += " ADD ";

            cmd += "[" + column + "] " + colDesc;
            return (cmd);
        }

        public static string AddColumn(string table, string column, string colDesc)
        {
            return (ModifyColumn(table, column, colDesc, false));
        }

        public static string AlterColumn(string table, string column, string colDesc)
        {
            return (ModifyColumn(table, column, colDesc, true));
        }

        /// <summary>
        /// The maximum is returned in a column named last.
        /// </summary>
        public static string GetMaxID(string table, string IDColumn)
        {
            string cmd = "SELECT MAX([" + IDColumn + "]) AS last FROM ";
            if (table.Contains("."))
                cmd += table;
            else
                cmd += "[" + table + "]";
            return (cmd);
        }

        /// <summary>
        /// Turns explicit inserts into the table's identity column on or off.
        /// </summary>
        public static string SetIdentityInsert(string table, bool on)
        {
            string cmd = "SET IDENTITY_INSERT ";
            if (table.Contains("."))
                cmd += table;
            else
                cmd += "[" + table + "]";
            if (on)
                cmd += " ON";
            else
                cmd += " OFF";
            return (cmd);
        }

    }
}
