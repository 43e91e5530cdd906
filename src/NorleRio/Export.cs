/*
 * Writes a DataTable as a CSV file with a header line of column names and then one line per row,
 * passing every value through CsvField for quoting. The file's name is the base name of a fresh
 * temporary file with a .csv extension. It returns that name, or an empty string if writing
 * failed.
 */
using System;
using System.Data;
using System.IO;

namespace NorleRio
{
    public static class Export
    {
        public static string ExportCSV(DataTable data, string aPath)
        {
            // GetTempFileName creates an empty temporary file, and only its base name is reused.
            // The file itself is handed to myFile.Delete before anything is written.
            string extTable = System.IO.Path.GetTempFileName();
            // This and the temp-file call run before the try, so their exceptions reach the caller
            // instead of producing the empty-string result.
            if (!aPath.EndsWith("\\")) aPath = aPath + ("\\");
            string ExportFileName = System.IO.Path.GetFileNameWithoutExtension(extTable) + ".csv";
            myFile.Delete(extTable);
            try
            {
                if (myFile.Exists(aPath + "\\" + ExportFileName)) myFile.Delete(aPath + "\\" + ExportFileName);
                using (FileStream stream = new FileStream(aPath + "\\" + ExportFileName, FileMode.OpenOrCreate))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        string line = string.Empty;
                        for (int i = 0; i < data.Columns.Count; i++)
                        {
                            if (i > 0)
                                line += (",");
                            line += CsvField(data.Columns[i].ColumnName);
                        }
                        writer.WriteLine(line);

                        // write the data
                        foreach (DataRow row in data.Rows)
                        {
                            line = string.Empty;
                            for (int i = 0; i < data.Columns.Count; i++)
                            {
                                if (i > 0)
                                    line += (",");
                                line += CsvField(row[i]);
                            }
                            writer.WriteLine(line);
                        }
                    }
                }
            }
            catch
            {
                // Only the bare file name is returned, never aPath joined to it. Any exception
                // while deleting, opening or writing turns the result into an empty string, so
                // callers test for that.
                ExportFileName = string.Empty;
            }
            return ExportFileName;
        }

        // a field holding a comma, a quote or a line break goes in quotes, its quotes doubled
        private static string CsvField(object value)
        {
            // Both null and DBNull become an empty field. For example, a"b,c comes out as
            // "a""b,c".
            string field = Convert.ToString(value);
            if (field.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
                field = "\"" + field.Replace("\"", "\"\"") + "\"";
            return field;
        }
    }
}
