/*
 * Wraps a DataRow, which may be null or detached, and reads its columns by name or index. Each
 * read returns null for a missing column or DBNull, and the typed fetches convert through
 * myConvert. The out-parameter variants report success instead of hiding failures behind a
 * default. dtfetch with a format first fits the format to the value's colons and AM/PM marker. A
 * lower-cased column-name cache supports index lookups and is cleared whenever the row is
 * replaced.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace NorleRio
{
     public class myDataRow {
         DataRow dr;
         private List<string> fdrFields = new List<string>();
         
        public myDataRow() {}
         public myDataRow(DataRow pdr) {dr = pdr; }

        /// <summary>
        /// The setter clears the name cache, because a new row can come from a table with other
        /// columns.
        /// </summary>
        public DataRow DataRow { get { return dr; } set { dr = value; fdrFields.Clear(); } }

        public bool ColumnExists(string field) {
            bool ret = false;
            if (dr != null)
                if (dr.Table != null)
                    ret = dr.Table.Columns.Contains(field);
            return ret;
        }
        /// <summary>
        /// Checks the index against the table's column count; a negative index, a null row or a
        /// missing table gives false.
        /// </summary>
        public bool ColumnExists(int col)
        {
            bool ret = false;
            if (col >= 0)
                if (dr != null)
                    if (dr.Table != null)
                        ret = dr.Table.Columns.Count > col;
            return ret;
        }

        public object ofetch(string field)
        {
            if (ColumnExists(field))
                if (!(dr[field] is DBNull))
                    return dr[field];
            return null;
        }

        public object ofetch(int dc)
        {
            if (ColumnExists(dc))
                if (!(dr[dc] is DBNull))
                    return dr[dc];
            return null;
        }
        public string fetch(int dc)
        {
            return myConvert.ToString(ofetch(dc)).TrimEnd(null);
        }
        public string fetch(string dn)
        {
            return myConvert.ToString(ofetch(dn)).TrimEnd(null);
        }
        public string sfetch(string dn)
        {
            return fetch( dn);
        }
        public bool bfetch(string dn)
        {
            return myConvert.ToBoolean(ofetch(dn));
        }
        public double dfetch(string dn)
        {
            return myConvert.ToDouble(ofetch(dn));
        }
        /// <summary>
        /// Succeeds only when the stored value is a boxed double. An int or decimal column returns
        /// false with d = 0.
        /// </summary>
        public bool dfetch(string dn, out double d)
        {
            d = 0.0;
            bool ret = false;
            try
            {
                object o = ofetch(dn);
                if (o != null)
                    if (o is double)
                    {
                        d = (double)o;
                        ret = true;
                    }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }
        
        public int ifetch(int dc)
        {
            return myConvert.ToInt32(ofetch(dc));
        }

        public int ifetch(string dn) 
        {
            return myConvert.ToInt32(ofetch(dn));
        }

        /// <summary>
        /// Accepts any value Convert.ToInt32 can handle, such as "42" or 3.0. A missing column or a
        /// failed conversion returns false with i = 0.
        /// </summary>
        public bool ifetch(string dn, out int i) {
            i = 0;
            bool ret = false;
            try {
                object o = ofetch(dn);
                if (o != null) {
                    i = Convert.ToInt32(o);
                    ret = true;
                }
            } catch {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Removes every listed character, so RemoveChars("12:30:00", ":") gives "123000".
        /// </summary>
        public static string RemoveChars(string s, string chars)
        {
            string ret = s;
            for (int i = 0; i < chars.Length; i++)
                ret = ret.Replace(chars.Substring(i, 1), string.Empty);
            return ret;
        }

        public static int CountChars(string ch, string s)
        {
            return s.Length - s.Replace(ch, string.Empty).Length;
        }
        
        
        /// <summary>
        /// Adapts a date format to the value. Given "3:15 PM" and "HH:mm:ss", it adds " tt", turns
        /// HH: into hh: and drops ":ss" because the value has one colon fewer, giving "hh:mm tt".
        /// Given "14:30:15" and "HH:mm", it appends ":s", giving "HH:mm:s".
        /// </summary>
        private string FormatCheck(string s, string pfmt) 
        {
            string f = pfmt;            
            try {
                bool isAMorPM = s.Contains("AM") || s.Contains("PM");
                string sub;
                if (f.Contains("tt"))                                                  // format includes tt
                {
                    if (!isAMorPM)                                                       // value does not
                    {
                        sub = " tt";
                        if (!f.Contains(sub))
                            sub = "tt";
                        f = f.Replace(sub, string.Empty).Replace("hh:", "HH:").Replace("h:", "H:");   // remove tt
                    }
                }
                else if (isAMorPM)                                                          // value has AM or PM
                {
                    f += " tt";             // ..add it
                    f = f.Replace("HH:", "hh:").Replace("H:", "h:");   // convert "H:" to "h:"
                }                

                int c_def = CountChars(":", f);
                int c_val = CountChars(":", s);
                if (c_def != c_val) {                                                            // number of ':' nicht gleich
                    // A ":s" inserted for seconds goes before the AM/PM part, or at the end when
                    // the last colon lies after the last space.
                    int e = f.LastIndexOf(":");
                    int tt = f.LastIndexOf(" ");
                    if (e > tt)                                                         // letzte ':' kommt nach tt
                        tt = f.Length;                                                   // .. aendern auf Anzahl Chars           
                    if (c_def > c_val) {                                                       // zuviele ':' im Format
                        sub = ":ss";                        
                        if (!f.Contains(sub))
                            sub = ":s";                        
                        f = f.Replace(sub, string.Empty);                                // ..letzes ':' entfernen
                    }
                    else                                                                 // zuwenig ':'
                        f = f.Substring(0, tt) + ":s" + f.Substring(tt);                 // ..Sekunden hinzufuegen
                }
            }
            catch { }
            return f;
        }

        public DateTime dtfetch(string dn)
        {
            return myConvert.ToDateTime(ofetch(dn));
        }

        /// <summary>
        /// True only when the adjusted format parses to something other than DateTime.MinValue, so
        /// a missing column or an unparseable string returns false.
        /// </summary>
        public bool dtfetch(string dn, string fmt, out DateTime dt) {
            dt = DateTime.MinValue;
            bool ret = false;
            try {               
                string sDate = sfetch(dn);
                fmt = FormatCheck(sDate, fmt);
                dt = myConvert.StrToDate(sDate, fmt.TrimEnd(null));
                ret = dt != DateTime.MinValue;
            }
            catch {
                ret = false;
            }
            return ret;
        }

        private void drGetFieldList() {
            try {
                // Filled only while empty, so it holds the column names of the current row's table
                // until the row is replaced.
                if (fdrFields.Count < 1) {

                    if (dr != null) {
                        DataTable st = dr.Table;
                        if (st != null) {
                            foreach (DataColumn c in st.Columns)
                                fdrFields.Add(c.ColumnName.ToLower());
                        }
                    }
                }
            }
            catch {
            }
        }

        public int drFieldToColumn(string field)
        {
            drGetFieldList();
            // Returns -1 for an unknown name. Comparison is case-insensitive through the
            // lower-cased cache.
            return fdrFields.IndexOf(field.ToLower());
        }

        public bool drColumn(int c)
        {
            drGetFieldList();
            return c >= 0 && c < fdrFields.Count;
        }
    }
}
