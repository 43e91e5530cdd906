/*
 * Runs statements through DoSQL and reads them back with typed fetches. It also covers row counts,
 * transactions whose changes others see only after commit, error text and logging, reconnecting
 * after a close, and schema and index lookups. Each test starts from a reset database and closes
 * the shared statement in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using NorleRio;
using Xunit;

namespace RemoteGate.Tests
{
    // SqlStmt and SqlConn against the test database, connected by the program's config name.
    public class SqlStmtTests : IDisposable
    {
        /// <summary>
        /// DoSQL connects on first use: the first test runs a query without calling dbConnect.
        /// </summary>
        SqlStmt stmt = new SqlStmt("connectionString");

        public SqlStmtTests()
        {
            TestDb.Reset();
        }

        public void Dispose()
        {
            stmt.Close();
        }

        [Fact]
        public void ConnectsByConfigNameWithLoginFromSettings()
        {
            Assert.True(stmt.DoSQL("SELECT name FROM card_type ORDER BY name"));

            // The login from settings appears in the connection text; getConnKey reads one key
            // from it.
            Assert.Contains("User=REMOTEGATE;Password=Gate.2026", stmt.ConnectionData);
            Assert.Equal("REMOTEGATE", stmt.Conn.getConnKey("user"));
        }

        [Fact]
        public void SelectFetchesTypedValuesAndReportsItsTime()
        {
            List<string> timed = new List<string>();
            SqlStmt.TimeOverEventHandler handler = (sender, secs, func, cmd) => timed.Add(func + ":" + cmd);
            SqlStmt.TimeOverEvent += handler;
            try
            {
                // Bound before DoSQL and used by @id in the statement.
                stmt.Add("@id", 1);
                Assert.True(stmt.DoSQL("SELECT d.name, d.dir_ection, d.addr_ess, d.open_flag, d.perm_open, l.lastupdate, CAST(NULL AS INTEGER) AS nothing " +
                    "FROM device d JOIN loop l ON l.id = d.loop_id WHERE d.id = @id"));
            }
            finally
            {
                // The event is static, so the handler is removed even on failure, keeping it out
                // of other tests.
                SqlStmt.TimeOverEvent -= handler;
            }

            // Field names match regardless of case; tfetch reads 0 as false, and an unknown field
            // gives an empty string.
            Assert.Equal("North Gate", stmt.fetch("NAME"));
            Assert.Equal(1, stmt.ifetch("dir_ection"));
            Assert.Equal(5.0, stmt.dfetch("addr_ess"));
            Assert.False(stmt.tfetch("open_flag"));
            Assert.Equal(new DateTime(2026, 12, 1, 8, 30, 0), stmt.dtfetch("lastupdate"));
            Assert.True(stmt.IsNull("nothing"));
            Assert.Equal(string.Empty, stmt.fetch("no_such_field"));
            // Fields come back in lower case in select order; dbSkip fails because only one row
            // matched.
            Assert.Equal(new[] { "name", "dir_ection", "addr_ess", "open_flag", "perm_open", "lastupdate", "nothing" }, stmt.rdrFields());
            Assert.False(stmt.dbSkip());
            Assert.Contains("DoSQL:SELECT d.name", timed.FirstOrDefault());
        }

        [Fact]
        public void UpdateCountsItsRowsAndDataTableHoldsThem()
        {
            Assert.True(stmt.DoSQL("UPDATE device SET open_flag = 1"));
            Assert.Equal(2, stmt.RowsAffected);
            // No device has id 99, so the update touches no row and DoSQLFormat returns false.
            Assert.False(stmt.DoSQLFormat("UPDATE device SET open_flag = 1 WHERE id = {0}", 99));

            DataTable dt = stmt.DoSQLdt("SELECT id, open_flag FROM device ORDER BY id");
            Assert.Equal(new[] { 1, 1 }, dt.Rows.Cast<DataRow>().Select(r => r.ifetch("open_flag")).ToArray());
        }

        [Fact]
        public void TransactionIsSeenByOthersOnlyWhenEnded()
        {
            SqlConn conn = new SqlConn("connectionString");
            Assert.True(conn.dbConnect());
            conn.StartTransaction();
            SqlStmt inTrans = new SqlStmt(conn);
            // inTrans runs on conn, so its update is inside conn's transaction; TestDb reads
            // separately and sees 0 until EndTransaction.
            inTrans.DoSQL("UPDATE settings SET auto_now = 1");

            Assert.True(conn.InTransaction());
            Assert.Equal("0", TestDb.Value("SELECT auto_now FROM settings"));
            conn.EndTransaction();
            Assert.Equal("1", TestDb.Value("SELECT auto_now FROM settings"));

            // a commit that fails (the unique index meets two cards of one type): rolled back and told
            conn.StartTransaction();
            inTrans.DoSQL("UPDATE settings SET auto_now = 0");
            inTrans.DoSQL("CREATE UNIQUE INDEX ux_cards ON cards (type_id)");
            // The commit fails here; the later read gives 1, so the 0 set inside was rolled back
            // and LastError holds the failure.
            conn.EndTransaction();
            bool read = inTrans.DoSQL("SELECT auto_now FROM settings");
            int autoNow = inTrans.ifetch("auto_now");
            conn.Close();
            Assert.Contains("duplicate", conn.LastError);
            Assert.True(read);
            Assert.Equal(1, autoNow);
        }

        [Fact]
        public void BadStatementFailsWithLastErrorAndLogsIt()
        {
            string logFile = Path.GetTempFileName();
            stmt.Mess = new MessLog(logFile);

            Assert.False(stmt.DoSQL("SELECT nope FROM device"));

            // LastError names the failing column in upper case.
            Assert.Contains("NOPE", stmt.LastError);
            string log = File.ReadAllText(logFile);
            File.Delete(logFile);
            // The log holds the failed statement followed by a new line and the error text.
            Assert.Contains(" SQL Error - SELECT nope FROM device" + Environment.NewLine, log);
            Assert.Contains(stmt.LastError, log);
        }

        [Fact]
        public void UnreachableDatabaseDoesNotConnect()
        {
            SqlConn conn = new SqlConn("Database=/var/lib/firebird/3.0/data/no_such.fdb;DataSource=localhost");

            Assert.False(conn.dbConnect());
            // An unreachable database gives false and leaves a message in LastError.
            Assert.NotEqual(string.Empty, conn.LastError);
        }

        [Fact]
        public void ClosingTheConnectionClosesItsOwnStatement()
        {
            Assert.True(stmt.DoSQL("SELECT id FROM device"));

            // Closing the connection disconnects its statement, and the next DoSQL connects again.
            stmt.Conn.Close();

            Assert.False(stmt.Connected());
            Assert.True(stmt.DoSQL("SELECT id FROM device"));
        }

        [Fact]
        public void SchemaLookUpsOnATable()
        {
            SqlConn conn = stmt.Conn;
            Assert.True(conn.dbConnect());

            Assert.True(conn.tableExists("GADGET"));
            Assert.False(conn.tableExists("nothing"));
            // Names come back in lower case, in column order; FieldExist matches regardless of
            // case.
            Assert.Equal(new[] { "id", "code", "amount", "qty" }, conn.FieldList("GADGET"));
            Assert.True(conn.FieldExist("GADGET", "Code"));
            Assert.False(conn.FieldExist("GADGET", "name"));
            Assert.Equal(4, conn.GetSchema("GADGET").Rows.Count);
            Assert.Equal(new Dictionary<string, string> { { "id", "integer" }, { "code", "varchar" }, { "amount", "decimal" }, { "qty", "integer" } },
                conn.TableLayout("GADGET"));
        }

        [Fact]
        public void CheckIndexFindsTheIndexOfAFieldList()
        {
            SqlConn conn = stmt.Conn;
            Assert.True(conn.dbConnect());
            int idInc;

            // QTY and code, in mixed case, find ix_gadget_code; the out value is 1 for it.
            Assert.Equal("ix_gadget_code", conn.checkIndex("GADGET", new[] { "QTY", "code" }, out idInc));
            Assert.Equal(1, idInc);
            // A lone id finds the primary key, whose engine-made name starts with rdb$primary.
            Assert.StartsWith("rdb$primary", conn.checkIndex("GADGET", new[] { "id" }));
            // code alone is only part of ix_gadget_code's fields, so no index matches.
            Assert.Equal(string.Empty, conn.checkIndex("GADGET", new[] { "code" }));
        }
    }
}
