/*
 * Builds a Firebird database once per process from schema.sql plus an extra gadget table, then
 * refills its tables with fixed rows on every Reset call. Exec and Value each open their own
 * connection from ConnectionString, so tests need no connection of their own.
 */
using System;
using System.Configuration;
using System.IO;

using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;
using NorleRio;

namespace RemoteGate.Tests
{
    // The test database: made anew from schema.sql once a run, its rows put back before each test.
    static class TestDb
    {
        /// <summary>
        /// Read once when the type is first used; a missing config entry makes that first use
        /// throw.
        /// </summary>
        public static readonly string ConnectionString = SqlConn.buildConnStr(
            ConfigurationManager.ConnectionStrings["RemoteGate.Properties.Settings.connectionString"].ConnectionString);

        /// <summary>
        /// Lets later Reset calls skip creation and only clear and refill rows.
        /// </summary>
        static bool created;

        public static void Reset()
        {
            if (!created)
            {
                // the character set of a database that createdb.sh makes: its lengths in bytes are its lengths in characters
                FbConnection.CreateDatabase(ConnectionString + ";Charset=NONE", 4096, true, true);
                // schema.sql must sit beside the test assembly's file; CreateDatabase above
                // overwrites any existing database.
                FbScript script = new FbScript(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(TestDb).Assembly.Location), "schema.sql")));
                script.Parse();
                using (FbConnection conn = new FbConnection(ConnectionString))
                {
                    conn.Open();
                    FbBatchExecution batch = new FbBatchExecution(conn);
                    batch.AppendSqlStatements(script);
                    // The true argument commits as the script runs.
                    batch.Execute(true);
                }
                Exec("CREATE TABLE gadget (id INTEGER NOT NULL PRIMARY KEY, code VARCHAR(10), amount DECIMAL(9,2), qty INTEGER)",
                    "CREATE INDEX ix_gadget_code ON gadget (code, qty)");
                // Set only after every creation step succeeds, so a failure makes the next Reset
                // rebuild the database from scratch.
                created = true;
            }
            // Device rows are deleted before the loop they point to by loop_id, and loop 1 is
            // inserted before the devices that use it.
            Exec("DELETE FROM device", "DELETE FROM loop", "DELETE FROM card_type", "DELETE FROM cards", "DELETE FROM settings", "DELETE FROM gadget",
                "INSERT INTO loop (id, name, lastupdate) VALUES (1, 'Loop A', '2026-12-01 08:30:00')",
                "INSERT INTO device (id, name, loop_id, dir_ection, addr_ess, online_flag, gate_up, perm_open, open_flag) VALUES (1, 'North Gate', 1, 1, 5, 1, 0, 0, 0)",
                "INSERT INTO device (id, name, loop_id, dir_ection, addr_ess, online_flag, gate_up, perm_open, open_flag) VALUES (2, 'South Gate', 1, 7, 6, 0, 1, 1, 0)",
                "INSERT INTO card_type (id, name) VALUES (1, 'Staff')",
                "INSERT INTO card_type (id, name) VALUES (2, 'Visitor')",
                "INSERT INTO cards (type_id, in_lot) VALUES (1, 1)",
                "INSERT INTO cards (type_id, in_lot) VALUES (2, 1)",
                "INSERT INTO cards (type_id, in_lot) VALUES (2, 1)",
                "INSERT INTO settings (auto_now, auto_now_grp) VALUES (0, 0)");
        }

        /// <summary>
        /// Statements run in order on one connection; the first failure throws and skips the rest.
        /// </summary>
        public static void Exec(params string[] statements)
        {
            using (FbConnection conn = new FbConnection(ConnectionString))
            {
                conn.Open();
                foreach (string sql in statements)
                    using (FbCommand cmd = new FbCommand(sql, conn))
                        cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row as text, or an empty string for no row or
        /// NULL; after Reset, "SELECT COUNT(*) FROM cards" gives "3".
        /// </summary>
        public static string Value(string select)
        {
            using (FbConnection conn = new FbConnection(ConnectionString))
            {
                conn.Open();
                using (FbCommand cmd = new FbCommand(select, conn))
                    return Convert.ToString(cmd.ExecuteScalar());
            }
        }
    }
}
