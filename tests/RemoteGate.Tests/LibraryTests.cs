/*
 * Covers CSV export, numbered file moves and backups, folder helpers, value and date conversions,
 * typed fetches from data rows, the dual-value dictionary's text and XML forms, and a key-wise
 * dictionary comparison. Tests that touch disk make their own temp folder and delete it at the
 * end. One test switches the process working folder and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using NorleRio;
using Xunit;

namespace RemoteGate.Tests
{
    // NorleRio's helpers that need no database.
    public class LibraryTests
    {
        /// <summary>
        /// A GUID in N format is 32 hex digits with no hyphens, so each call gets its own folder.
        /// </summary>
        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Row 0 has a name with trailing spaces and a stamp without seconds; row 1 has null qty
        /// and price and a month-first stamp with seconds.
        /// </summary>
        static DataTable Table()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("name", typeof(string));
            dt.Columns.Add("qty", typeof(int));
            dt.Columns.Add("price", typeof(double));
            dt.Columns.Add("stamp", typeof(string));
            dt.Rows.Add("bolt  ", 4, 0.5, "10.12.2026 13:05");
            dt.Rows.Add("nut", DBNull.Value, DBNull.Value, "12-10-2026 13:05:09");
            return dt;
        }

        [Fact]
        public void ExportCsvWritesHeaderAndRows()
        {
            string dir = NewFolder();
            DataTable dt = Table();
            dt.Rows.Add("washer, \"flat\"", 1, 0.25, "");

            string name = Export.ExportCSV(dt, dir);

            // the library joins its paths with Windows separators
            string file = dir + "\\\\" + name;
            // Expected: a header from column names, nulls as empty fields, trailing spaces kept,
            // and a comma field quoted with its inner quotes doubled.
            Assert.Equal(new[] { "name,qty,price,stamp", "bolt  ,4,0.5,10.12.2026 13:05", "nut,,,12-10-2026 13:05:09", "\"washer, \"\"flat\"\"\",1,0.25," },
                File.ReadAllLines(file));
            File.Delete(file);
            Directory.Delete(dir);
            // The folder was just deleted, so a path under it gives an empty string instead of a
            // file name.
            Assert.Equal(string.Empty, Export.ExportCSV(dt, Path.Combine(dir, "missing")));
        }

        [Fact]
        public void FileMoveMakesAUniqueNameAndBackUpCopies()
        {
            string dir = NewFolder();
            string from = Path.Combine(dir, "a.txt"), to = Path.Combine(dir, "b.txt");
            File.WriteAllText(from, "new");
            File.WriteAllText(to, "old");

            // b.txt exists, so the moved file takes the next free numbered name, b_1.txt, and the
            // old b.txt stays.
            string moved = myFile.Move(from, to, true);
            string cwd = Directory.GetCurrentDirectory();
            string backup, movedHere;
            // bare file names stay in the working folder
            Directory.SetCurrentDirectory(dir);
            try
            {
                // b_1 is taken, so the backup copy is b_2; a bare name passed in gives a bare name
                // back.
                backup = myFile.BackUp("b.txt");
                File.WriteAllText("c.txt", "c");
                // With b_1 and b_2 taken, the move lands on b_3.
                movedHere = myFile.Move("c.txt", "b.txt", true);
            }
            finally
            {
                // The working folder is shared by the whole process, so it is restored even if a
                // call throws.
                Directory.SetCurrentDirectory(cwd);
            }

            Assert.Equal(Path.Combine(dir, "b_1.txt"), moved);
            Assert.Equal("new", File.ReadAllText(moved));
            Assert.False(myFile.Exists(from));
            Assert.Equal("old", File.ReadAllText(to));
            Assert.Equal("b_2.txt", backup);
            Assert.Equal("old", File.ReadAllText(Path.Combine(dir, backup)));
            Assert.Equal("b_3.txt", movedHere);
            Assert.Equal("c", File.ReadAllText(Path.Combine(dir, movedHere)));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DirectoryHelpersCreateListAndDelete()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            myDirectory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "x.csv"), "");
            File.WriteAllText(Path.Combine(dir, "y.txt"), "");

            Assert.True(myDirectory.Exists(dir));
            Assert.Equal(2, myDirectory.GetFiles(dir).Length);
            Assert.Equal(new[] { Path.Combine(dir, "x.csv") }, myDirectory.GetFiles(dir, "*.csv"));
            myDirectory.Delete(dir);
            // The test expects Delete to leave a folder that still holds files.
            Assert.True(myDirectory.Exists(dir));
            // A missing folder gives an empty list rather than an exception.
            Assert.Empty(myDirectory.GetFiles(Path.Combine(dir, "none")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ConvertsStringsFlagsAndNumbersWithDefaults()
        {
            Assert.True(myConvert.ToBoolean("1"));
            // A readable 0 wins over the default true.
            Assert.False(myConvert.ToBoolean("0", true));
            Assert.True(myConvert.ToBoolean("True"));
            Assert.True(myConvert.ToBoolean("yes", true));
            Assert.True(myConvert.ToBoolean((short)1));
            Assert.False(myConvert.ToBoolean(DBNull.Value));
            Assert.Equal(string.Empty, myConvert.ToString(DBNull.Value));
            Assert.Equal("x", myConvert.ToString(null, "x"));
            Assert.Equal(7, myConvert.ToInt("7"));
            Assert.Equal(-1, myConvert.ToInt("7a", -1));
            Assert.Equal(1, myConvert.ToInt32(true));
            // Out-of-range numbers clamp: 1e12 becomes int.MaxValue, -1e30 becomes long.MinValue,
            // and DBNull gives 0.
            Assert.Equal(int.MaxValue, myConvert.ToInt32(1e12));
            Assert.Equal(0, myConvert.ToInt32(DBNull.Value));
            Assert.Equal(long.MinValue, myConvert.ToInt64(-1e30));
            Assert.Equal(2.5, myConvert.ToDouble("2.5"));
            Assert.Equal(0.0, myConvert.ToDouble(null));
            // Each byte becomes two upper-case hex digits: 10 is 0A, 255 is FF.
            Assert.Equal("0AFF", myConvert.ByteArrayToString(new byte[] { 10, 255 }));
        }

        [Fact]
        public void ConvertsDatesAndTimes()
        {
            DateTime day = new DateTime(2026, 12, 10);
            Assert.Equal(new DateTime(2026, 12, 10, 13, 5, 0), myConvert.ToDateTime("10.12.2026 13:05", DateTime.MinValue, "dd.MM.yyyy HH:mm"));
            Assert.Equal(DateTime.MinValue, myConvert.ToDateTime("soon"));
            Assert.Equal(day, myConvert.ToDateTime(DBNull.Value, day));
            // An integer counts as minutes added to DateTime.MinValue: 90 gives one hour thirty.
            Assert.Equal(DateTime.MinValue.AddMinutes(90), myConvert.ToDateTime(90));
            // Three digits read as hour then minutes, 705 as 7:05; colon text adds seconds; the
            // twelve-digit stamp gives its trailing 23:59 on the given day.
            Assert.Equal(day.AddHours(7).AddMinutes(5), myConvert.ToTime("705", day));
            Assert.Equal(day.AddHours(13).AddMinutes(5).AddSeconds(9), myConvert.ToTime("13:05:09", day));
            Assert.Equal(day.AddHours(23).AddMinutes(59), myConvert.ToTime("202612102359", day));
        }

        [Fact]
        public void DataRowFetchesTypedValues()
        {
            DataTable dt = Table();
            myDataRow row = new myDataRow(dt.Rows[0]);
            myDataRow empty = new myDataRow(dt.Rows[1]);
            int i;
            double d;

            // Field names match regardless of case, and text comes back trimmed: bolt without its
            // two spaces.
            Assert.Equal("bolt", row.fetch("NAME"));
            Assert.Equal(4, row.ifetch(1));
            Assert.True(row.dfetch("price", out d));
            Assert.Equal(0.5, d);
            Assert.False(empty.dfetch("price", out d));
            Assert.False(empty.ifetch("qty", out i));
            // Four columns means indexes 0 to 3, so 4 does not exist; STAMP maps to index 3.
            Assert.False(row.ColumnExists(4));
            Assert.Equal(string.Empty, row.fetch("missing"));
            Assert.Equal(3, row.drFieldToColumn("STAMP"));

            // The same fetches as DataRow extension methods; a null price reads as 0.0.
            Assert.Equal("bolt", dt.Rows[0].sfetch("name"));
            Assert.True(dt.Rows[0].ifetch("qty", out i));
            Assert.Equal(4, i);
            Assert.False(dt.Rows[1].ifetch("qty", out i));
            Assert.Equal(0.0, dt.Rows[1].dfetch("price"));
            Assert.False(dt.Rows[0].ColumnExists("missing"));
        }

        [Fact]
        public void DataRowDateFetchFitsTheFormatToTheValue()
        {
            DataTable dt = Table();
            DateTime dt1, dt2;

            // a value without seconds: the format's seconds go
            Assert.True(new myDataRow(dt.Rows[0]).dtfetch("stamp", "dd.MM.yyyy HH:mm:ss", out dt1));
            Assert.Equal(new DateTime(2026, 12, 10, 13, 5, 0), dt1);
            // a 12-hour format, a value without AM/PM: read as 24 hours
            Assert.True(new myDataRow(dt.Rows[1]).dtfetch("stamp", "MM-dd-yyyy h:mm:ss tt", out dt2));
            Assert.Equal(new DateTime(2026, 12, 10, 13, 5, 9), dt2);
            // Both h and hh accept a 24-hour value that lacks AM/PM.
            Assert.True(new myDataRow(dt.Rows[1]).dtfetch("stamp", "MM-dd-yyyy hh:mm:ss tt", out dt2));
            Assert.Equal(new DateTime(2026, 12, 10, 13, 5, 9), dt2);
            // a 24-hour format, a value with AM/PM: read as 12 hours
            dt.Rows[1]["stamp"] = "12-10-2026 01:05:09 PM";
            Assert.True(new myDataRow(dt.Rows[1]).dtfetch("stamp", "MM-dd-yyyy HH:mm:ss", out dt2));
            Assert.Equal(new DateTime(2026, 12, 10, 13, 5, 9), dt2);
            // a value that does not fit the format
            Assert.False(new myDataRow(dt.Rows[0]).dtfetch("stamp", "yyyy-MM-dd HH:mm", out dt1));
        }

        [Fact]
        public void DualValueDictionaryPrintsAndRoundTripsThroughXml()
        {
            DualValueDictionary<string, int, string> dict = new DualValueDictionary<string, int, string>();
            dict.Add("a", 1, "one");
            dict.Add("b", 2, "two");

            // Entries come in added order, each key|value1|value2, joined by ^.
            Assert.Equal("a|1|one^b|2|two", dict.ToString());
            DualList<string, int, string> back = dict.DeserializeObject(dict.SerializeObject());
            Assert.Equal("a|1|one^b|2|two", back.ToString());
            // Text that is not XML gives an empty collection instead of throwing.
            Assert.Empty(dict.DeserializeObject("<not xml"));

            TripleValueDictionary<int, string, int, bool> triple = new TripleValueDictionary<int, string, int, bool>();
            triple.Add(1, "x", 2, true);
            // The key indexer gives the entry, whose Value3 holds the fourth type argument.
            Assert.True(triple[1].Value3);
        }

        [Fact]
        public void DictionaryContainsComparesTheGivenKeys()
        {
            Dictionary<string, int> first = new Dictionary<string, int> { { "a", 1 }, { "b", 2 }, { "c", 3 } };
            List<string> keys = new List<string> { "a", "b", "z" };

            // Only listed keys count: c differs but is unlisted, and z is in neither dictionary,
            // so the result is true.
            Assert.True(first.DictionaryContains(new Dictionary<string, int> { { "a", 1 }, { "b", 2 }, { "c", 9 } }, keys));
            Assert.False(first.DictionaryContains(new Dictionary<string, int> { { "a", 1 }, { "b", 5 } }, keys));
            // A listed key held by one dictionary and missing from the other makes it false,
            // whichever side holds it.
            Assert.False(first.DictionaryContains(new Dictionary<string, int> { { "z", 1 } }, keys));
            Assert.False(new Dictionary<string, int> { { "a", 1 } }.DictionaryContains(first, keys));
        }
    }
}
