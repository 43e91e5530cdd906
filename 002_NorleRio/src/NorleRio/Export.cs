using System;
using System.Data;
using System.IO;

namespace NorleRio
{
    public static class Export
    {
        public static string ExportCSV(DataTable data, string aPath)
        {
            string extTable = System.IO.Path.GetTempFileName();
            if (!aPath.EndsWith("\\")) aPath = aPath + ("\\");
            string ExportFileName = System.IO.Path.GetFileNameWithoutExtension(extTable) + ".csv";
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
                            line += data.Columns[i].ColumnName;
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
                                line += (row[i]);
                            }
                            writer.WriteLine(line);
                        }
                    }
                }
            }
            catch { }
            return ExportFileName;
        }
    }
}
