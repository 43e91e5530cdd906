using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

namespace NorleRio {
    /// <summary> this helperclass standard type conversions</summary>
   public static class myConvert
    {        
        public static string ToString(object o)
        {
            return ToString(o, string.Empty);
        }
        public static string ToString(object o, string def)
        {           
            try { 
              if (o == null || o is DBNull)
                return def;
            return Convert.ToString(o);
            }
            catch {
                return def;
            }
        }
        public static Boolean ToBoolean( object o)
        {
            return ToBoolean(o, false);
        }
        public static Boolean ToBoolean( object o, bool def)
        {
            try {
                if (o == null || o is DBNull)
                   return def;
                if (o is string || o is char) {
                    bool i;
                    // Accepts "true" or "false" in any case, then "1" and "0". Any other text
                    // gives def.
                    string s = (o is char ? ((char)o).ToString() : (string)o);
                    if (!bool.TryParse(s, out i)) {
                        if (s == "1" || s == "0")
                            i = (s == "1");
                        else
                        i = def;
                    }
                    return i;
                }
                // A DateTime is refused here, because Convert.ToBoolean would throw for it.
                if (o is DateTime)
                    return def;
                // Other numeric types go through Convert, so any nonzero value gives true.
                return Convert.ToBoolean(o);
            } catch {
                return def;
            }
        } 
        public static Double ToDouble(object o)
        {
            return ToDouble(o, 0.0);
        }
        public static Double ToDouble(object o, double def)
        {
            try { 
              if (o == null || o is DBNull)
                return def;
                if (o is string || o is char) {
                    double d;
                    if (!double.TryParse(o is char ? ((char)o).ToString() : (string)o, out d))
                        d = def;
                    return d;
                }
                if (o is DateTime)
                    return ((DateTime)o).Ticks / TimeSpan.TicksPerMillisecond;
               return Convert.ToDouble(o);
            }
            catch {
                  return def;
            }
        }

        public static int ToInt(object o) {
            return ToInt32(o, 0);
        }

        public static int ToInt(object o, int def) {
            return ToInt32(o, def);
        }

        public static int ToInt32(object o){
            return ToInt32(o, 0);
        }
     
        public static int ToInt32(object o, int def) {
            try 
            { 
              if (o == null || o is DBNull) 
                return def;
                if (o is string || o is char) {
                    int n;
                    if (!int.TryParse(o is char ? ((char)o).ToString() : (string)o, out n))
                        n = def;
                    return n;
                }
                if (o is bool)
                    return ((bool)o ? 1 : 0);
                if (o is DateTime)
                    return (int)(((DateTime)o).Ticks / TimeSpan.TicksPerMinute);
                if (o is double)
                {
                    // Out-of-range doubles are clamped instead of throwing. Values inside the
                    // range go to Convert.ToInt32, which rounds to the nearest even on ties, so
                    // 2.5 gives 2 and 3.5 gives 4.
                    if ((double)o >= int.MaxValue)
                        return int.MaxValue;
                    else if ((double)o <= int.MinValue)
                        return int.MinValue;
                }
                return Convert.ToInt32(o);
            }
            catch
            {
                return def;
            }
        }

        public static long AsciiToInt(object o) {
            return AsciiToInt(o, 0);
        }

        /// <summary>
        /// Packs up to the first three characters as base-256 digits, padding on the right for
        /// shorter text. "AB" gives (65·256 + 66)·256 = 4276736. Non-string input gives def.
        /// </summary>
        public static long AsciiToInt(object o, int def) {
            try {
                if (o == null || o is DBNull)
                    return def;
                if (o is string || o is char) {                   
                    string s = (o is char ? ((char)o).ToString() : (string)o);
                    long l = 0;
                    int i = 0;
                    foreach (char c in s) {
                        l *= 256;
                        l += c;
                        if (++i > 2)
                            break;
                    }
                    for (; i < 3; i++)
                        l *= 256;
                    return l;
                }
                return def;
            }
            catch {
                return def;
            }
        }

        public static long ToInt64(object o){
            return ToInt64(o, 0);
        }

        public static long ToInt64(object o, long def)
        {
            try {
                if (o == null || o is DBNull)
                    return def;
                if (o is string || o is char)
                {
                   long n;
                   if (!long.TryParse(o is char ? ((char)o).ToString() : (string)o, out n))
                        n = def;
                    return n;
                }
                if (o is bool)
                    return ((bool)o ? 1 : 0);
                if (o is DateTime)
                    return (((DateTime)o).Ticks / TimeSpan.TicksPerMinute);
                if (o is double) {
                    // Same clamping as ToInt32, using the long range.
                    if ((double)o >= long.MaxValue)
                        return long.MaxValue;
                    else if ((double)o <= long.MinValue)
                        return long.MinValue;
                }
                return Convert.ToInt64(o);
            }
            catch
            {
                return def;
            }
        }
        
        public static DateTime ToDateTime( object o) 
        {
            return ToDateTime(o, DateTime.MinValue, string.Empty);
        }

       
        public static DateTime ToDateTime( object o, DateTime def)
        {
            return ToDateTime( o, def, string.Empty);
        }

        public static DateTime ToDateTime( object o, DateTime def, string fmt)
        {
            try
            {                
                if (o == null || o is DBNull)
                    return def;
               
                if (o is string) {
                    DateTime t;
                    if (!string.IsNullOrEmpty(fmt)) {
                        // With a format, parsing is exact but tolerates surrounding and inner
                        // whitespace. NoCurrentDateDefault leaves the date at 0001-01-01 for
                        // time-only formats.
                        if (!DateTime.TryParseExact((string)o, fmt, null,
                            System.Globalization.DateTimeStyles.AllowLeadingWhite | System.Globalization.DateTimeStyles.AllowTrailingWhite |
                            System.Globalization.DateTimeStyles.AllowInnerWhite | System.Globalization.DateTimeStyles.NoCurrentDateDefault, out t))
                            t = def;
                    }
                    else if (!DateTime.TryParse( (string)o, out t))
                        t = def;                    
                    return t;
                }               
                if (o is double)                    
                    return DateTime.MinValue.AddMilliseconds((double)o);                                       
                // Minutes past DateTime.MinValue, so 90 gives 1 h 30 min after DateTime.MinValue.
                if (o is int)                                      
                    return DateTime.MinValue.AddMinutes((int)o);                    
                if (o is DateTime)
                    return (DateTime)o;               
                // Any other type, including long, falls back to def.
                return def;
            }
            catch
            {
                return def;
            }
        }
        /// <summary>
        /// Builds a time of day from digits with optional colons and puts it on the date part of
        /// date. "9:05" loses its colon, is padded to "0905" and parsed as HHmm, giving 09:05. Two
        /// or more colons switch the format to HHmmss. Longer input keeps only its trailing digits,
        /// and a failed parse yields midnight.
        /// </summary>
        public static DateTime ToTime(string time, DateTime date) 
        {
            string f="HHmm";
            if (time.Contains(":")) {
                int l = time.Length;
                time = time.Replace(":", "");
                if (l - time.Length > 1)
                    f += "ss";
            }
            int lf = f.Length;
            if (time.Length > lf)
                time = time.Substring(time.Length - lf);
            else time = time.PadLeft(f.Length, '0');
            DateTime t = myConvert.ToDateTime(time, DateTime.MinValue, f);
            t = date.Date.Add(t.TimeOfDay);
            return t;
        }
        public static byte[] ToByteArray(object o)
        {
            try
            {
                // Any value that is not a byte array fails the cast and gives null.
                if (o != null && !(o is DBNull))
                    return (byte[])o;
                return null;
            }
            catch
            {
                return null;
            }
        }
        
        #region "adaption"
        public static int StrToIntDef(string s, int def)
        {
            return ToInt32(s, def);
        }

        public static double StrToFloatDef(string s, double def)
        {
            return ToDouble(s, def);
        }

        public static DateTime StrToDate(string s)
        {
            return ToDateTime(s, DateTime.MinValue, string.Empty);
        }
        public static DateTime StrToDate(string s, string fmt) 
        {
            return ToDateTime( s, DateTime.MinValue, fmt);
        }      
                
        #endregion
        
        /// <summary>
        /// Hex-encodes the bytes with two uppercase digits each, so {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        public static string ByteArrayToString( byte[] abData)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder(abData.Length * 2);
                    for (int i = 0; i < abData.Length; i++)
                        sb.AppendFormat("{0:X2}", abData[i]);
                    return sb.ToString();
                }

        /// <summary>
        /// The first row holds the column names and each later row the cell values as strings. A
        /// ToString failure stores the exception message in that cell. A null DataTable gives an
        /// empty array.
        /// </summary>
        public static string [][] DataTableToStringArray(DataTable dt)
        {
            List<string> lst;           
            List<string[]> lstR = new List<string[]>();         
            if (dt != null) {
                lst = new List<string>();
                foreach (DataColumn dc in dt.Columns)
                    lst.Add(dc.ColumnName);
                lstR.Add(lst.ToArray());
                List<string> lstc = new List<string>();
                foreach (DataRow dr in dt.Rows) {
                    lstc.Clear();
                    foreach (string cn in lst)
                    {
                        try { 
                        if (dr[cn] != null)
                        {		
                            try
                            {
                                lstc.Add(dr[cn].ToString());
                            }
                            catch(Exception er)
                            {
                                lstc.Add(er.Message);
                            }
                        }
                        else
                            lstc.Add("");
                        }                 
                        catch {}
                    }
                    lstR.Add(lstc.ToArray());
                }                
            }
            return lstR.ToArray();
        }
    }
    
}
