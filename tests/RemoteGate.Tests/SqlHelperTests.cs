/*
 * Checks the SQL text SqlHelper builds from added fields: INSERT, UPDATE, VALUES and WHERE forms,
 * amounts added in place, removal, comparison and per-database date literals. It also checks
 * SqlCommands' fixed statements. The second class runs on the reset test database. There the
 * helper reads column layouts to cut values, StmtAdd binds parameters, and AddDiff compares with a
 * row a SqlStmt has read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

using NorleRio;
using Xunit;

namespace RemoteGate.Tests
{
    public class SqlHelperTests
    {
        [Fact]
        public void InsertAndUpdateTextQuoteStringsAndWriteNulls()
        {
            SqlHelper h = new SqlHelper(SqlHelper.dbType.Firebird);
            h.Add("name", "O'Brien");
            h.Add("qty", 3);
            h.Add("note", (string)null);
            h.Add("flag", true);
            h.AddNow("changed");

            // Strings get single quotes with inner quotes doubled, null and true become null and
            // 1, and AddNow gives current_timestamp.
            Assert.Equal("INSERT INTO t (name,qty,note,flag,changed) VALUES ('O''Brien',3,null,1,current_timestamp)", h.BuildInsert("INSERT INTO t"));
            // With false, BuildCmd builds an UPDATE from the table name and appends the WHERE
            // text.
            Assert.Equal("UPDATE t SET name='O''Brien',qty=3,note=null,flag=1,changed=current_timestamp WHERE id=1", h.BuildCmd("t", false, "WHERE id=1"));
            // BuildValues separates values with a comma and a space, unlike the insert's bare
            // commas.
            Assert.Equal("'O''Brien', 3, null, 1, current_timestamp", h.BuildValues());
        }

        [Fact]
        public void WhereTextJoinsListsNullsAndCompares()
        {
            SqlHelper h = new SqlHelper(SqlHelper.dbType.Firebird);
            h.Clear(true);
            h.Add("id", new List<int> { 1, 2 });
            h.Add("name", new List<string> { "a", "b'c" }, true);
            h.Add("gone", (string)null);
            // SetCompare swaps = for the given operator on the entry Add returns; both qty entries
            // stay, giving a range.
            h.SetCompare(h.Add("qty", 5), ">");
            h.SetCompare(h.Add("qty", 9), "<");

            // Conditions join with and; lists become in (...) with strings quoted, and null
            // becomes is null.
            Assert.Equal("WHERE id in (1,2) and name in ('a','b''c') and gone is null and qty>5 and qty<9", h.BuildWhere("WHERE"));
        }

        [Fact]
        public void ChangeRemoveAndAddAmountWorkOnTheAddedValues()
        {
            SqlHelper h = new SqlHelper();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // a culture whose decimal separator is a comma: the SQL text keeps the point
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                h.Add("qty", 2);
                // AddAmount adds to the value already held: 2 + 3 gives 5, and 1.5 + 1.0 gives
                // 2.5.
                h.AddAmount("qty", 3);
                h.Add("price", 1.5);
                h.AddAmount("price", 1.0);
                h.Change("name", "x");
                // Change replaces the entry of the same name, so only 'y' remains.
                h.Change("name", "y");
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal("5, 2.5, 'y'", h.BuildValues());
            SqlHelper other = new SqlHelper();
            other.Add("qty", "5", false);
            // qty matches other's unquoted 5; price and name are missing from other, so they are
            // the differences.
            Assert.Equal(new[] { "price", "name" }, h.Compare(other));
            // 7 matches the summed lengths of the value texts 5, 2.5 and 'y': 1 + 3 + 3.
            Assert.Equal(7, h.DataSize());

            h.Remove("qty");
            h.Remove("price");
            Assert.False(h.Empty());
            h.Remove("name");
            Assert.True(h.Empty());
            Assert.False(h.AnyQuery());
        }

        [Fact]
        public void DatesAndTimestampsFollowTheDatabaseType()
        {
            DateTime d = new DateTime(2026, 12, 10, 13, 5, 9);
            // For each database type: the date literal, the current-time function, and
            // DateTime.MinValue written as null; DBF keeps only the date part.
            Dictionary<SqlHelper.dbType, string> expected = new Dictionary<SqlHelper.dbType, string>
            {
                { SqlHelper.dbType.SqlServer, "d='2026-12-10 13:05:09',n=GETDATE(),m=null" },
                { SqlHelper.dbType.Firebird, "d='2026-12-10 13:05:09',n=current_timestamp,m=null" },
                { SqlHelper.dbType.Oracle, "d=to_date('2026-12-10 13:05:09','YYYY-MM-DD HH24:MI:SS'),n=SYSDATE,m=null" },
                { SqlHelper.dbType.DBF, "d={^2026-12-10},n=DATETIME(),m=null" },
            };
            foreach (KeyValuePair<SqlHelper.dbType, string> e in expected)
            {
                SqlHelper h = new SqlHelper(e.Key);
                h.Add("d", d);
                h.AddNow("n");
                h.Add("m", DateTime.MinValue);
                Assert.Equal("UPDATE t SET " + e.Value, h.BuildUpdate("UPDATE t"));
            }
            // timeStamp defaults to the ODBC escape form; its Oracle form puts a space after the
            // comma, unlike BuildUpdate's.
            Assert.Equal("{ts '2026-12-10 13:05:09'}", SqlHelper.timeStamp(d));
            Assert.Equal("to_date('2026-12-10 13:05:09', 'YYYY-MM-DD HH24:MI:SS')", SqlHelper.timeStamp(d, SqlHelper.dbType.Oracle));
        }

        [Fact]
        public void SqlCommandsText()
        {
            // Plain names are bracketed; schema-prefixed names such as dbo.t are written
            // unbracketed.
            Assert.Equal("CREATE INDEX [ix] ON [t] (a,b)", SqlCommands.CreateIndex("ix", "t", "a,b"));
            Assert.Equal("DROP INDEX dbo.t.[ix]", SqlCommands.DropIndex("ix", "dbo.t"));
            Assert.Equal("ALTER TABLE [t] ADD [c] int", SqlCommands.AddColumn("t", "c", "int"));
            Assert.Equal("ALTER TABLE dbo.t ALTER COLUMN [c] bigint", SqlCommands.AlterColumn("dbo.t", "c", "bigint"));
            Assert.Equal("SELECT MAX([id]) AS last FROM [t]", SqlCommands.GetMaxID("t", "id"));
            Assert.Equal("SET IDENTITY_INSERT [t] ON", SqlCommands.SetIdentityInsert("t", true));
            Assert.Equal("SET IDENTITY_INSERT [t] OFF", SqlCommands.SetIdentityInsert("t", false));
        }
    }

    // SqlHelper with the test database: column lengths, bound values, values compared with a row.
    public class SqlHelperDbTests : IDisposable
    {
        /// <summary>
        /// Named by the program's config entry; connected in the constructor and closed in Dispose.
        /// </summary>
        SqlStmt stmt = new SqlStmt("connectionString");

        public SqlHelperDbTests()
        {
            TestDb.Reset();
            stmt.dbConnect();
        }

        public void Dispose()
        {
            stmt.Close();
        }

        [Fact]
        public void ResetCutsValuesToTheColumnLength()
        {
            SqlHelper h = new SqlHelper("GADGET", stmt.Conn);
            h.Add("id", 1);
            h.Add("code", "ABCDEFGHIJKLMN");
            h.Add("amount", 123456789.5);
            h.Add("qty", 12345678901L);

            Assert.True(stmt.DoSQL(h.BuildInsert("INSERT INTO gadget")));
            // code keeps 10 of its 14 characters, an amount too large for the decimal column
            // becomes 9999999.00, and a qty beyond the integer column becomes 0.
            Assert.Equal("ABCDEFGHIJ|9999999.00|0", TestDb.Value("SELECT code || '|' || amount || '|' || qty FROM gadget"));

            // bound values are not numbers to be cut: their names stay in the text
            SqlHelper bound = new SqlHelper("GADGET", stmt.Conn);
            bound.Add("id", 2);
            // This overload binds under @new_amount; the shorter one binds under the field's own
            // name.
            stmt.Add(bound, "amount", "@new_amount", 5.5);
            stmt.Add(bound, "qty", 7);
            Assert.True(stmt.DoSQL(bound.BuildInsert("INSERT INTO gadget")));
            Assert.Equal("5.50|7", TestDb.Value("SELECT amount || '|' || qty FROM gadget WHERE id = 2"));
        }

        [Fact]
        public void StmtAddBindsTheValueAsAParameter()
        {
            SqlHelper h = new SqlHelper(SqlHelper.dbType.Firebird);
            stmt.Add(h, "name", "Gate 'One'");

            // The text holds a parameter named after the field, so the quotes in the value need no
            // doubling.
            Assert.Equal("UPDATE device SET name=@name WHERE id = 1", h.BuildUpdate("UPDATE device", "WHERE id = 1"));
            Assert.True(stmt.DoSQL(h.BuildUpdate("UPDATE device", "WHERE id = 1")));
            Assert.Equal("Gate 'One'", TestDb.Value("SELECT name FROM device WHERE id = 1"));
        }

        [Fact]
        public void AddDiffAddsOnlyValuesThatDifferFromTheRow()
        {
            Assert.True(stmt.DoSQL("SELECT device.name, dir_ection, addr_ess, lastupdate FROM device JOIN loop ON loop.id = device.loop_id WHERE device.id = 1"));
            SqlHelper h = new SqlHelper(SqlHelper.dbType.Firebird);

            // AddDiff compares with the field of stmt's current row; equal values return -1 and
            // add nothing.
            Assert.Equal(-1, h.AddDiff("name", "North Gate", stmt));
            Assert.Equal(-1, h.AddDiff("dir_ection", 1, stmt));
            Assert.Equal(-1, h.AddDiff("lastupdate", new DateTime(2026, 12, 1, 8, 30, 0), stmt));
            h.AddDiff("addr_ess", 7.0, stmt);
            h.AddDiff("name", "North", stmt);

            // Only the two differing values are added, in call order; the double 7.0 prints as 7.
            Assert.Equal("UPDATE device SET addr_ess=7,name='North'", h.BuildUpdate("UPDATE device"));
        }

        [Fact]
        public void CreateUnionFillsTheOtherTablesFieldsWithNull()
        {
            // Columns follow the first table; those the second lacks are filled with null, and
            // TableNumber tags each part.
            Assert.Equal("select id,name,lastupdate,0 as TableNumber from LOOP with (nolock)  union select id,name,null,1 as TableNumber from CARD_TYPE with (nolock)  ORDER BY 1",
                SqlHelper.CreateUnion("LOOP", "CARD_TYPE", "", "", "ORDER BY 1", stmt.Conn));
        }
    }
}
