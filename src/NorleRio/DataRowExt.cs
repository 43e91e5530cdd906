/*
 * Extension methods that read a named column from a DataRow and convert it. ofetch returns the raw
 * value, or null when the row has no table, the column is absent or the value is DBNull. Every
 * typed fetch passes that result through myConvert, so missing or null data yields the type's
 * default (empty string, false, 0, DateTime.MinValue) instead of an exception.
 */
using System;
using System.Data;

namespace NorleRio
{
    public static class DataRowExt
    {

        public static bool ColumnExists(this DataRow dr,string field) {
            bool ret = false;
            if (dr.Table != null)
                ret = dr.Table.Columns.Contains(field);
            return ret;                 
        }

        public static Object ofetch(this DataRow dr, string field)
        {
            if (ColumnExists(dr, field))
                if (!(dr[field] is DBNull))
                    return dr[field];
            return null;
        }

        public static string fetch(this DataRow dr, string field)
        {
            // TrimEnd(null) strips trailing whitespace, so values from fixed-width CHAR columns
            // come back without their padding.
            return myConvert.ToString(ofetch(dr, field)).TrimEnd(null);
        }

        public static string sfetch(this DataRow dr, string field)
        {
            return myConvert.ToString(ofetch(dr, field)).TrimEnd(null);
        }
        public static bool bfetch(this DataRow dr, string field) {
            return myConvert.ToBoolean(ofetch(dr, field));
        }
        public static double dfetch(this DataRow dr, string field) {
            return myConvert.ToDouble(ofetch(dr, field));
        }
        public static int ifetch(this DataRow dr, string field) {
            return myConvert.ToInt32(ofetch(dr, field));
        }
        /// <summary>
        /// Unlike the single-argument ifetch, this reports failure: it returns false when the value
        /// is missing or Convert.ToInt32 throws (for example on "abc"), and i then stays 0.
        /// </summary>
        public static bool ifetch(this DataRow dr, string dn, out int i) {
            i = 0;
            bool ret = false;
            try {
                object o = ofetch(dr, dn);
                if (o != null) {
                    i = Convert.ToInt32(o);
                    ret = true;
                }
            }
            catch {
                ret = false;
            }
            return ret;
        }
        public static long lfetch(this DataRow dr, string field) {
            return myConvert.ToInt64(ofetch(dr, field));
        }
        public static DateTime dtfetch(this DataRow dr, string field)
        {
            return myConvert.ToDateTime(ofetch(dr, field));
        }       

    }
}
