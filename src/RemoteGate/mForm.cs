/*
 * Shows a window that lists gate devices read from the database and lets an operator open a gate,
 * toggle or set permanent-open for gates, and reset passback and groups through settings flags. On
 * load, fillListBox builds the list columns from the columns table and calls RefreshListBox, which
 * queries device joined to loop and turns each row into a list item in column order; fillComboBox
 * then loads card types. The CellCreating handler swaps in custom cell elements, so the "Open" and
 * "Perm" columns show buttons wired to button_open_Click and button_perm_Click. Every database
 * action opens its own SqlStmt and closes it in a finally block, and the actions that change
 * perm_open reload the whole list afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;

using Telerik.WinControls.UI;
using Telerik.WinControls;

using NorleRio;

using System.ComponentModel;

namespace RemoteGate
{
    public partial class mForm : RadForm
    {
        /// <summary>
        /// Default cell element for the columns without buttons; it derives from the stock data
        /// cell so the list can still style it as one.
        /// </summary>
        sealed class NormalCellElement : DetailListViewDataCellElement
        {
            public NormalCellElement(DetailListViewVisualItem owner, ListViewDetailColumn column)
                : base(owner, column)
            { }

            /// <summary>
            /// Reports the stock cell type so the theme gives this element the same styles as an
            /// unmodified data cell.
            /// </summary>
            protected override Type ThemeEffectiveType
            {
                get { return typeof(DetailListViewDataCellElement); }
            }

            /// <summary>
            /// This method is used by the ListViewDetailRowElement to check which element type should be created
            /// for a certain header cell. 
            /// </summary>
            public override bool IsCompatible(ListViewDetailColumn data, object context)
            {
                return (data.HeaderText != "Open");
            }
        }

         /// <summary>
         /// Cell element that hosts an "Open" button; the click handler is supplied by the form, so
         /// the cell itself holds no gate logic.
         /// </summary>
         class ButtonCellElementOpen : DetailListViewDataCellElement
        {
            private RadButtonElement button;

            /// <summary>
            /// The button field is assigned in CreateChildElements, so this subscription depends on
            /// that having already run during base construction.
            /// </summary>
            public ButtonCellElementOpen(DetailListViewVisualItem owner, ListViewDetailColumn column, EventHandler btnClick)
                : base(owner, column)
            {
                button.Click += btnClick;
            }

            protected override void CreateChildElements()
            {
                base.CreateChildElements();
                this.button = new RadButtonElement();
                this.button.Text = "Open";
                this.Children.Add(this.button);
            }

            public override void Synchronize()
            {
                base.Synchronize();
                // Blanks the cell text after the base copies the bound value, so only the button
                // shows; the field for this column is always empty anyway.
                this.Text = "";
            }

            /// <summary>
            /// This method is used by the ListViewDetailRowElement to check which element type should be created
            /// for a certain header cell. 
            /// </summary>
            public override bool IsCompatible(ListViewDetailColumn data, object context)
            {
                // Keeps recycled elements of this type on the "Open" column only, matching the
                // header test in rlvDevices_CellCreating.
                return (data.HeaderText == "Open");
            }
        }

         /// <summary>
         /// Same shape as ButtonCellElementOpen, but labelled "Perm" and used for the "Perm" column
         /// with button_perm_Click.
         /// </summary>
         class ButtonCellElementPerm : DetailListViewDataCellElement
         {
             private RadButtonElement button;

             public ButtonCellElementPerm(DetailListViewVisualItem owner, ListViewDetailColumn column, EventHandler btnClick)
                 : base(owner, column)
             {
                 button.Click += btnClick;
             }

             protected override void CreateChildElements()
             {
                 base.CreateChildElements();
                 this.button = new RadButtonElement();
                 this.button.Text = "Perm";
                 this.Children.Add(this.button);
             }

             public override void Synchronize()
             {
                 base.Synchronize();
                 this.Text = "";
             }

             /// <summary>
             /// This method is used by the ListViewDetailRowElement to check which element type should be created
             /// for a certain header cell. 
             /// </summary>
             public override bool IsCompatible(ListViewDetailColumn data, object context)
             {
                 return (data.HeaderText == "Perm");
             }
         }

         /// <summary>
         /// Each row pairs a query field name, also used as the list column name, with its header
         /// text; the row order fixes both the column order and the order of values in each list
         /// item. Names containing '*' mark button columns that have no database field.
         /// </summary>
         static string[,] columns = {
                           { "*","Open" },
                           {"**","Perm" },
                           { "dname","Name" },
                           { "dir_ection","Direction" },
                           { "online_flag","Online" },
                           { "gate_up","GateUp"},
                           { "perm_open", "PermOpen" },
                           { "lname", "Loop" },
                           { "addr_ess", "Address" },
                           { "id", "ID" }
                      };



        /// <summary>
        /// Indexed by the stored dir_ection value; the last entry, "None", also covers out-of-range
        /// values.
        /// </summary>
        static string[] gate_direction = { "Reset", "Inbound", "Outbound", "None" };

        /// <summary>
        /// Data source of cboCardType, kept as a field so fillComboBox clears and refills the same
        /// bound list.
        /// </summary>
        BindingList<CardTypeItem> cardTypes = new BindingList<CardTypeItem>();

        public mForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The device list is built first; fillListBox shows its own errors in a message box, so a
        /// failure there does not stop the card types from loading.
        /// </summary>
        private void mForm_Load(object sender, EventArgs e)
        {
            fillListBox();
            fillComboBox();
        }

        private void fillComboBox()
        {
            

            SqlStmt sql_stmt = new SqlStmt("connectionString");
            try
            {
                cboCardType.Items.Clear();
                // The boolean from DoSQL and then dbSkip drives the loop: a row is read while it
                // is true.
                bool more = sql_stmt.DoSQL("SELECT * FROM card_type ORDER BY name");


                cardTypes.Clear();
                // The "<All>" entry with id -1 always comes first; btnResetPB_Click treats -1 as a
                // request to set the global auto_now flag instead of resetting one card type.
                cardTypes.Add(new CardTypeItem("<All>", -1));



                while (more)
                {

                    cardTypes.Add(new CardTypeItem(sql_stmt.fetch("name"), sql_stmt.ifetch("id")));
                    more = sql_stmt.dbSkip();

                }


                cboCardType.DisplayMember = "Name";
                cboCardType.ValueMember = "Id";
                // DataSource is set after DisplayMember and ValueMember, so the drop-down shows
                // Name and exposes Id as each item's value.
                cboCardType.DataSource = cardTypes;

            }

            finally
            {

                sql_stmt.Close();
            }

        }


        /// <summary>
        /// Reloads every device row from the database; the only lighter refresh is updateStatus,
        /// which touches just the GateUp cells.
        /// </summary>
        private void RefreshListBox()
        {
            SqlStmt sql_stmt = new SqlStmt("connectionString");
            try
            {
                // Clearing first makes each call replace the rows rather than append to them.
                rlvDevices.Items.Clear();
                bool more = sql_stmt.DoSQL("SELECT device.name as dname,loop_id,device.id," +
                    "dir_ection,gate_up,addr_ess,online_flag,perm_open,open_flag,loop.name as lname,loop.lastupdate FROM device LEFT JOIN loop on loop.id=device.loop_id");
                while (more)
                {
                    List<String> fields = new List<String>();
                    for (int i = 0; i < columns.GetLength(0); i++)
                    {
                        String field = columns[i, 0];
                        // Button columns get an empty string so the value list stays aligned with
                        // the columns table.
                        if (!field.Contains('*'))
                        {
                            field = sql_stmt.fetch(field);

                            switch (columns[i, 0])
                            {
                                case "dir_ection":
                                    // Values outside 0 to 3 fall back to the last index. Example:
                                    // 2 gives "Outbound", while 9 or -1 gives index 3, "None".
                                    int ix = myConvert.ToInt(field) >= 0 && myConvert.ToInt(field) < gate_direction.Length ? myConvert.ToInt(field) : gate_direction.Length - 1;
                                    field = gate_direction[ix];
                                    break;
                                case "online_flag":
                                case "gate_up":
                                case "perm_open":
                                    // These flag columns are shown as "Yes" or "No" text.
                                    field = myConvert.ToBoolean(field) ? "Yes" : "No";
                                    break;
                            }
                        }
                        else field = String.Empty;
                        fields.Add(field);
                    }


                    // Values follow column order, so item["id"] and item["dname"], read by the
                    // click handlers, resolve by column name to these entries.
                    ListViewDataItem item = new ListViewDataItem("", fields.ToArray());
                    rlvDevices.Items.Add(item);
                    more = sql_stmt.dbSkip();

                }

                // Widths are fitted after all rows are in, so each column fits its longest value.
                foreach (ListViewDetailColumn c in rlvDevices.Columns) c.BestFit();

            }
            catch (Exception mE) { MessageBox.Show(mE.Message); }
            finally
            {
                // Closing in finally releases the statement even when a fetch throws and the
                // message box is shown.
                sql_stmt.Close();
                sql_stmt = null;
            }
        }

        private void fillListBox()
        {
            try
            {
                // The handler is attached before the columns are added, so cells for the new
                // columns already pass through rlvDevices_CellCreating. Each call appends the full
                // column set again; mForm_Load calls it once.
                rlvDevices.CellCreating += new ListViewCellElementCreatingEventHandler(rlvDevices_CellCreating);
                rlvDevices.ViewType = ListViewType.DetailsView;
                rlvDevices.ItemSpacing = 5;
                for (int i = 0; i < columns.GetLength(0); i++)
                {
                    String col = columns[i, 0];
                    ListViewDetailColumn c = new ListViewDetailColumn(col, columns[i, 1]);
                    c.AutoSizeMode = ListViewBestFitColumnMode.AllCells;
                    // The id column stays hidden but still holds the value that the click handlers
                    // and PermOpen read.
                    if (c.Name == "id") c.Visible = false;
                    rlvDevices.Columns.Add(c);
                }

                RefreshListBox();
            }
            catch (Exception mE) { MessageBox.Show(mE.Message); }

        }

        /// <summary>
        /// Refreshes only the GateUp cell of rows already in the list, matched by id, without
        /// rebuilding the list; a listed id missing from the query result is left unchanged.
        /// Dictionary.Add throws if the query returns the same id twice.
        /// </summary>
        private void updateStatus()
        {
            Dictionary<int, bool> UpdVa = new Dictionary<int, bool>();
             SqlStmt sql_stmt = new SqlStmt("connectionString");
             try
             {
                 bool more = sql_stmt.DoSQL("SELECT device.id,gate_up,online_flag FROM device LEFT JOIN loop on loop.id=device.loop_id");
                 while (more)
                 {
                     UpdVa.Add(sql_stmt.ifetch("id"), sql_stmt.tfetch("gate_up"));
                     more = sql_stmt.dbSkip();
                 }
             }
             finally
             {
                 sql_stmt.Close();
                 sql_stmt = null;
             }

             foreach(ListViewDataItem itm in rlvDevices.Items)
             {
                 int nID = myConvert.ToInt(itm["id"]);
                 if (UpdVa.ContainsKey(nID))
                 {
                     itm["gate_up"] = UpdVa[nID] ? "Yes" : "No";
                     Global.messLog.Flush("Gate {0}  Status {1}",itm["gate_up"],  UpdVa[nID] ? "Yes" : "No" );

                 }
             }
             // Lets the form process pending messages, such as repainting the changed cells,
             // before returning.
             Application.DoEvents();
        }

        /// <summary>
        /// Replaces each default data cell: the "Open" and "Perm" headers get button cells bound to
        /// the form's click handlers, and every other column gets NormalCellElement. Elements that
        /// are not data cells are left as created.
        /// </summary>
        void rlvDevices_CellCreating(object sender, ListViewCellElementCreatingEventArgs e)
        {
            if (e.CellElement is DetailListViewDataCellElement)
            {
                if (e.CellElement.Data.HeaderText == "Open") e.CellElement = new ButtonCellElementOpen(((DetailListViewDataCellElement)e.CellElement).RowElement, (ListViewDetailColumn)e.CellElement.Data, new EventHandler(button_open_Click));
                else
                    if (e.CellElement.Data.HeaderText == "Perm") e.CellElement = new ButtonCellElementPerm(((DetailListViewDataCellElement)e.CellElement).RowElement, (ListViewDetailColumn)e.CellElement.Data, new EventHandler(button_perm_Click));
                else e.CellElement = new NormalCellElement(((DetailListViewDataCellElement)e.CellElement).RowElement, (ListViewDetailColumn)e.CellElement.Data);
            }
        }

        void button_perm_Click(object sender, EventArgs e)
        {
            // The sender is the button element; its parent is the cell, whose Row is the list
            // item, and the hidden id column is read from that item.
            ListViewDataItem itm = ((ButtonCellElementPerm)((RadButtonElement)sender).Parent).Row;
            int nID = myConvert.ToInt(itm["id"]);
            // Rows without a positive id are ignored.
            if (nID > 0)
            {
                SqlStmt sql_stmt = new SqlStmt("connectionString");

                try
                {
                    sql_stmt.DoSQLFormat("select perm_open FROM device where id = {0}", nID);
                    String action; int UpdVal;

                    // Toggles the value stored in the database, not the one shown: true gives
                    // action "Disable" and value 0, false gives "Enable" and 1. Example: with
                    // perm_open true on "Gate A", the prompt reads "Disable permanent open device
                    // 'Gate A'?".
                    if (sql_stmt.tfetch("perm_open")) { action = "Disable"; UpdVal = 0; }
                    else { action = "Enable"; UpdVal = 1; }

                    // The log entry is written only after OK and an update that reports success.
                    if (MessageBox.Show(string.Format("{1} permanent open device '{0}'?", itm["dname"], action), "Permanent Open", MessageBoxButtons.OKCancel) == DialogResult.OK)
                    if (sql_stmt.DoSQLFormat("update device set perm_open = {1} where id={0}", nID,UpdVal))
                    Global.messLog.Flush("Perm {0} {1}", itm["dname"], UpdVal == 1 ? "Enabled" : "Disabled");

                    // The list is reloaded whether or not the user confirmed.
                    RefreshListBox();
                    
                }



                finally
                {
                    sql_stmt.Close();
                    sql_stmt = null;
                }
            }
        }

        void button_open_Click(object sender, EventArgs e)
        {
            // Finds the row the same way as button_perm_Click.
            ListViewDataItem itm = ((ButtonCellElementOpen)((RadButtonElement)sender).Parent).Row;
            int nID = myConvert.ToInt(itm["id"]);
            if (nID > 0)
            {
            if (MessageBox.Show("Open gate '" + itm["dname"]+"'?", "Gate Up", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                SqlStmt sql_stmt = new SqlStmt("connectionString");

                try
                {


                    // Sets open_flag to 1 for the device and logs only when the update reports
                    // success; nothing here clears the flag or reloads the list.
                    if (sql_stmt.DoSQLFormat("update device set open_flag=1 where id={0}", nID))
                        Global.messLog.Flush("Open {0}", itm["dname"]);
                }



                finally
                {
                    sql_stmt.Close();
                    sql_stmt = null;
                }
            }
            }
        }

        private void btnResetPB_Click(object sender, EventArgs e)
        {
            // Stops before SelectedItem.Text and Value are used below when nothing is selected.
            if (cboCardType.SelectedItem == null)
            {
                RadMessageBox.Show("Please select a card type to reset", "Invalid Card Type");
                return;
            }

            if (RadMessageBox.Show(String.Format("Are you sure you want to reset passback for all cards of type '{0}'?", cboCardType.SelectedItem.Text),
                "Reset Passback", MessageBoxButtons.YesNo, RadMessageIcon.Question) == DialogResult.Yes)
            {
                // Disabled during the update; the finally block re-enables it even when the
                // statement throws.
                btnResetPB.Enabled = false;

                SqlStmt sql_stmt = new SqlStmt("connectionString");
                try
                {
                    // Value is the bound Id, so -1 is the "<All>" entry: it sets settings.auto_now
                    // instead of clearing in_lot for one card type.
                    if ((int)cboCardType.SelectedItem.Value == -1)
                    {
                        sql_stmt.DoSQL("UPDATE settings SET auto_now = 1");
                    }
                    else
                    {
                        int cardType_id = (int)cboCardType.SelectedItem.Value;
                        // Example: type id 4 clears in_lot on every card whose type_id is 4.
                        sql_stmt.DoSQLFormat("UPDATE cards SET in_lot = 0 WHERE type_id = {0}", cardType_id);
                    }
                }
                finally
                {
                    sql_stmt.Close();
                    btnResetPB.Enabled = true;
                }
            }
        }

        private void btnResetGroups_Click(object sender, EventArgs e)
        {
            if (RadMessageBox.Show("Are you sure you want to reset groups?", "Reset Groups",
                MessageBoxButtons.YesNo, RadMessageIcon.Question) == DialogResult.Yes)
            {
                SqlStmt sql_stmt = new SqlStmt("connectionString");
                try
                {
                    // Only sets a settings flag; no group rows are touched here.
                    sql_stmt.DoSQL("UPDATE settings SET auto_now_grp = 1");
                }
                finally
                {
                    sql_stmt.Close();
                }
            }
        }

        private void cboCardType_VisualListItemFormatting(object sender, VisualItemFormattingEventArgs args)
        {
            // Gives the drop-down items the combo's own 12pt font, so the open list matches the
            // closed text.
            args.VisualItem.Font = cboCardType.Font;
        }

        /// <summary>
        /// Sets perm_open for every listed device with one statement: true from "Perm Open All",
        /// false from "Reset Perm Open". When false, the prompt is prefixed with "Reset ".
        /// </summary>
        private void PermOpen(bool permOpen)
        {
            if (RadMessageBox.Show((permOpen?string.Empty:"Reset ")+ "Permanently Open All Gates?", "Permanent Open", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                List<string> lstDevIds = new List<string>();
                foreach(ListViewDataItem itm in rlvDevices.Items)
                {
                    int nID = myConvert.ToInt(itm["id"]);
                    // Ids come from the rows currently in the list, not from the table, so devices
                    // added since the last refresh are left out.
                    if (nID > 0) lstDevIds.Add(nID.ToString());
                }

                if (lstDevIds.Count>0)
                {
                    SqlStmt sql_stmt = new SqlStmt("connectionString");

                    try
                    {
                        // Example: rows with ids 3, 7 and 9 and permOpen true give "update device
                        // set perm_open = 1 where id in (3,7,9)". Nothing is sent when no row has
                        // a positive id.
                        sql_stmt.DoSQLFormat("update device set perm_open = {1} where id in ({0})", string.Join(",", lstDevIds.ToArray()), permOpen? 1: 0);
                        // The list is reloaded so its PermOpen column shows the new values.
                        RefreshListBox();

                    }
                    finally
                    {
                        sql_stmt.Close();
                        sql_stmt = null;
                    }

                }
            }
        }


        /// <summary>
        /// Handler of the "Perm Open All" button.
        /// </summary>
        private void btnOpenAll_Click(object sender, EventArgs e)
        {
            PermOpen(true);

        }

        /// <summary>
        /// Handler of the button labelled "Reset Perm Open", which clears perm_open for all listed
        /// devices.
        /// </summary>
        private void btnPermCloseAll_Click(object sender, EventArgs e)
        {
            PermOpen(false);
        }

      
    }
}
