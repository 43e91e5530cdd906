/*
 * Starts the program: SQL statements get the shared message log, then the main window runs until
 * it is closed.
 */
using System;
using System.Windows.Forms;

using NorleRio;

namespace RemoteGate
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            SqlStmt.stmtMess = Global.messLog;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new mForm());
        }
    }
}
