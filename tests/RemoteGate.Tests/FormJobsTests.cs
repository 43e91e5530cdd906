/*
 * Each test works from a freshly reset database. It opens the window, finds controls by name,
 * clicks buttons and answers the boxes they raise through Answer. It then reads results back
 * through TestDb.Value and LogSinceStart. A timer is needed because a modal dialog blocks the
 * click until it closes. LogSinceStart depends on the log length taken in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using NorleRio;
using Telerik.WinControls.UI;
using Xunit;

namespace RemoteGate.Tests
{
    // The jobs of the Remote Gate window, driven as the operator does: its buttons, its dialogs answered.
    public class FormJobsTests : IDisposable
    {
        /// <summary>
        /// The tests expect the program's log to be this file beside the program's assembly; it
        /// outlives each run, so only its tail is read.
        /// </summary>
        static readonly string logFile = Path.Combine(Path.GetDirectoryName(typeof(mForm).Assembly.Location), "RemoteGate.log");

        mForm form;
        /// <summary>
        /// Log length in bytes when the test began; LogSinceStart seeks past it so lines from
        /// earlier tests are ignored.
        /// </summary>
        long logStart;

        public FormJobsTests()
        {
            // xUnit makes a new instance for each test, so the reset runs before every test.
            TestDb.Reset();
            logStart = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
        }

        public void Dispose()
        {
            // form stays null when the test never opened one, or was cleared because the test
            // closed it itself.
            if (form != null)
                form.Dispose();
        }

        void Open()
        {
            form = new mForm();
            form.Show();
            // Lets the shown form handle its queued messages before the test reads its controls.
            Application.DoEvents();
        }

        T Get<T>(string name) where T : Control
        {
            // Searches nested controls too; Single throws unless exactly one control has the name,
            // and the cast throws on another type.
            return (T)form.Controls.Find(name, true).Single();
        }

        RadListView List
        {
            get { return Get<RadListView>("rlvDevices"); }
        }

        static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in All(c))
                    yield return child;
            }
        }

        // the button of a device row in the list
        Button RowButton(string text, int row)
        {
            // Buttons are taken in control-tree order, which the tests take to match row order;
            // ElementAt throws when fewer buttons carry the text.
            return All(List).OfType<Button>().Where(b => b.Text == text).ElementAt(row);
        }

        // runs an action; each message box it shows is answered, and its caption kept
        static List<string> Answer(DialogResult answer, Action action)
        {
            List<string> captions = new List<string>();
            using (Timer timer = new Timer { Interval = 50 })
            {
                // A WinForms timer ticks on the UI thread, and the modal dialog's own message loop
                // keeps ticks coming while action is blocked inside it; setting DialogResult
                // closes each modal form.
                timer.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        captions.Add(f.Text);
                        f.DialogResult = answer;
                    }
                };
                timer.Start();
                action();
            }
            return captions;
        }

        string LogSinceStart()
        {
            if (!File.Exists(logFile))
                return string.Empty;
            // ReadWrite sharing lets the file open even while another handle has it open for
            // writing.
            using (FileStream fs = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Seek(logStart, SeekOrigin.Begin);
                return new StreamReader(fs).ReadToEnd();
            }
        }

        static string[] Row(ListViewDataItem item)
        {
            return new[] { "dname", "dir_ection", "online_flag", "gate_up", "perm_open", "lname", "addr_ess", "id" }.Select(c => (string)item[c]).ToArray();
        }

        [Fact]
        public void ProgramMainOpensTheWindowListingDevicesAndCardTypes()
        {
            List<string[]> rows = null;
            List<string> cardTypes = null;
            List<string> columns = null;
            // Application.Run blocks until its window closes, so a timer polls until the window is
            // visible, copies the list, columns and card types, then closes it, letting Run
            // return.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    mForm shown = Application.OpenForms.OfType<mForm>().FirstOrDefault();
                    if (shown == null || !shown.Visible)
                        return;
                    timer.Stop();
                    form = shown;
                    rows = List.Items.Select(Row).ToList();
                    columns = List.Columns.Where(c => c.Visible).Select(c => c.HeaderText).ToList();
                    cardTypes = Get<RadDropDownList>("cboCardType").Items.Cast<CardTypeItem>().Select(c => c.Name).ToList();
                    shown.Close();
                    form = null;
                };
                timer.Start();
                // Main takes no arguments, so null serves as both the target and the argument
                // list.
                typeof(mForm).Assembly.EntryPoint.Invoke(null, null);
            }

            Assert.Same(Global.messLog, SqlStmt.stmtMess);
            Assert.Equal(new[] { "Open", "Perm", "Name", "Direction", "Online", "GateUp", "PermOpen", "Loop", "Address" }, columns);
            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { "North Gate", "Inbound", "Yes", "No", "No", "Loop A", "5", "1" }, rows[0]);
            Assert.Equal(new[] { "South Gate", "None", "No", "Yes", "Yes", "Loop A", "6", "2" }, rows[1]);
            Assert.Equal(new[] { "<All>", "Staff", "Visitor" }, cardTypes);
        }

        [Fact]
        public void DirectionShowsResetInboundOutboundAndNoneOutOfRange()
        {
            TestDb.Exec("UPDATE device SET dir_ection = 0 WHERE id = 1", "UPDATE device SET dir_ection = 2 WHERE id = 2",
                "INSERT INTO device (id, name, loop_id, dir_ection) VALUES (3, 'East Gate', 1, -1)",
                "INSERT INTO device (id, name, loop_id, dir_ection) VALUES (4, 'West Gate', 1, 3)");
            Open();

            // 0 shows Reset and 2 Outbound, while device 1's seeded 1 shows Inbound; -1 and 3 fall
            // outside and both show None.
            Assert.Equal(new[] { "Reset", "Outbound", "None", "None" }, List.Items.Select(i => (string)i["dir_ection"]).ToArray());
        }

        [Fact]
        public void OpenSetsTheOpenFlagOfThatGateAndLogsIt()
        {
            Open();

            // Row 1 is South Gate; Open asks through a Gate Up box, and Cancel leaves every
            // open_flag at 0.
            Assert.Equal(new[] { "Gate Up" }, Answer(DialogResult.Cancel, () => RowButton("Open", 1).PerformClick()));
            Assert.Equal("0", TestDb.Value("SELECT SUM(open_flag) FROM device"));

            // OK sets the flag on that gate only, and the last log line ends with the action and
            // gate name.
            Answer(DialogResult.OK, () => RowButton("Open", 1).PerformClick());
            Assert.Equal("1", TestDb.Value("SELECT open_flag FROM device WHERE id = 2"));
            Assert.Equal("0", TestDb.Value("SELECT open_flag FROM device WHERE id = 1"));
            Assert.EndsWith(" Open South Gate", LogSinceStart().TrimEnd());
        }

        [Fact]
        public void PermEnablesThenDisablesPermanentOpenOfOneGate()
        {
            Open();

            // Perm toggles: the first click turns perm_open on for North Gate and its list cell
            // follows, the second turns it off.
            Answer(DialogResult.OK, () => RowButton("Perm", 0).PerformClick());
            Assert.Equal("1", TestDb.Value("SELECT perm_open FROM device WHERE id = 1"));
            Assert.Equal("Yes", List.Items[0]["perm_open"]);

            Answer(DialogResult.OK, () => RowButton("Perm", 0).PerformClick());
            Assert.Equal("0", TestDb.Value("SELECT perm_open FROM device WHERE id = 1"));
            Assert.Equal("No", List.Items[0]["perm_open"]);
            Assert.Equal("1", TestDb.Value("SELECT perm_open FROM device WHERE id = 2"));

            string[] log = LogSinceStart().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // Substring(20) skips the 19-character yyyy-MM-dd HH:mm:ss stamp and the space
            // MessLog.Flush puts before each message.
            Assert.Equal(new[] { "Perm North Gate Enabled", "Perm North Gate Disabled" }, log.Select(l => l.Substring(20)).ToArray());
        }

        [Fact]
        public void PermOpenAllThenResetPermOpenSwitchEveryListedGate()
        {
            Open();

            // Every listed device gets perm_open, so the sum is 2 and both cells show Yes.
            Assert.Equal(new[] { "Permanent Open" }, Answer(DialogResult.OK, () => Get<RadButton>("btnPermOpenAll").PerformClick()));
            Assert.Equal("2", TestDb.Value("SELECT SUM(perm_open) FROM device"));
            Assert.Equal(new[] { "Yes", "Yes" }, List.Items.Select(i => (string)i["perm_open"]).ToArray());

            Answer(DialogResult.OK, () => Get<RadButton>("btnPermCloseAll").PerformClick());
            Assert.Equal("0", TestDb.Value("SELECT SUM(perm_open) FROM device"));
            Assert.Equal(new[] { "No", "No" }, List.Items.Select(i => (string)i["perm_open"]).ToArray());
        }

        [Fact]
        public void ResetPassbackForAllOrOneCardType()
        {
            Open();
            RadDropDownList cardType = Get<RadDropDownList>("cboCardType");
            RadButton resetPB = Get<RadButton>("btnResetPB");

            // Index 0 is <All>: Yes raises auto_now and leaves in_lot on the cards, still summing
            // to 3.
            cardType.SelectedIndex = 0;
            Assert.Equal(new[] { "Reset Passback" }, Answer(DialogResult.Yes, () => resetPB.PerformClick()));
            Assert.Equal("1", TestDb.Value("SELECT auto_now FROM settings"));
            Assert.Equal("3", TestDb.Value("SELECT SUM(in_lot) FROM cards"));

            // Index 2 is Visitor in the Main test's listing; only type_id 2 cards are cleared, so
            // the sum drops from 3 to type 1's 1.
            cardType.SelectedIndex = 2;
            Answer(DialogResult.Yes, () => resetPB.PerformClick());
            Assert.Equal("0", TestDb.Value("SELECT SUM(in_lot) FROM cards WHERE type_id = 2"));
            Assert.Equal("1", TestDb.Value("SELECT SUM(in_lot) FROM cards WHERE type_id = 1"));
        }

        [Fact]
        public void ResetPassbackWithoutCardTypeWarnsAndWritesNothing()
        {
            Open();
            Get<RadDropDownList>("cboCardType").SelectedIndex = -1;

            // With no selection the button only warns; neither settings nor cards change.
            Assert.Equal(new[] { "Invalid Card Type" }, Answer(DialogResult.OK, () => Get<RadButton>("btnResetPB").PerformClick()));
            Assert.Equal("0", TestDb.Value("SELECT auto_now FROM settings"));
            Assert.Equal("3", TestDb.Value("SELECT SUM(in_lot) FROM cards"));
        }

        [Fact]
        public void ResetGroupsSetsAutoNowGroup()
        {
            Open();

            // On Yes, auto_now_grp is raised.
            Assert.Equal(new[] { "Reset Groups" }, Answer(DialogResult.Yes, () => Get<RadButton>("btnResetGroups").PerformClick()));
            Assert.Equal("1", TestDb.Value("SELECT auto_now_grp FROM settings"));
        }
    }
}
