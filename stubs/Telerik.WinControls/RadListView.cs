// Stand-in for Telerik UI for WinForms: RadListView in its details view and its cell elements,
// with only the members RemoteGate's mForm uses. Each cell element is shown by WinForms controls:
// its Text in a label, each RadButtonElement among its Children as a button.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// Imitates Telerik's RadListView details view on a scrolling Panel whose columns and items
    /// point back to the list. Inserting a column or clearing the items rebuilds every header and
    /// cell panel, and inserting an item builds just its row. Setting a value by column name
    /// resynchronizes that row's cell labels. Each cell element is passed through CellCreating,
    /// synchronized, and then shown as a label followed by one button for each RadButtonElement
    /// child.
    /// </summary>
    public enum ListViewType { ListView, IconsView, DetailsView }

    public enum ListViewBestFitColumnMode { None, HeaderCells, DataCells, AllCells }

    public delegate void ListViewCellElementCreatingEventHandler(object sender, ListViewCellElementCreatingEventArgs e);

    public class ListViewCellElementCreatingEventArgs : EventArgs
    {
        public ListViewCellElementCreatingEventArgs(DetailListViewDataCellElement cellElement)
        {
            CellElement = cellElement;
        }

        public DetailListViewDataCellElement CellElement { get; set; }
    }

    public class RadElement
    {
        public RadElement()
        {
            Children = new RadElementCollection(this);
        }

        public string Text { get; set; }

        public RadElement Parent { get; internal set; }

        public RadElementCollection Children { get; private set; }
    }

    public class RadElementCollection : Collection<RadElement>
    {
        private readonly RadElement owner;

        internal RadElementCollection(RadElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, RadElement item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    public class RadButtonElement : RadElement
    {
        public event EventHandler Click;

        internal void PerformClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    public class DetailListViewVisualItem
    {
        internal DetailListViewVisualItem(ListViewDataItem data)
        {
            Data = data;
        }

        public ListViewDataItem Data { get; private set; }
    }

    public class DetailListViewDataCellElement : RadElement
    {
        public DetailListViewDataCellElement(DetailListViewVisualItem owner, ListViewDetailColumn column)
        {
            RowElement = owner;
            Data = column;
            CreateChildElements();
        }

        public DetailListViewVisualItem RowElement { get; private set; }

        public ListViewDetailColumn Data { get; private set; }

        public ListViewDataItem Row
        {
            get { return RowElement.Data; }
        }

        protected virtual Type ThemeEffectiveType
        {
            get { return GetType(); }
        }

        protected virtual void CreateChildElements() { }

        public virtual void Synchronize()
        {
            Text = Convert.ToString(Row[Data.Name]);
        }

        /// <summary>
        /// Nothing in this stub calls this, whereas Telerik consults it when deciding whether a
        /// cell element can be reused for a column.
        /// </summary>
        public virtual bool IsCompatible(ListViewDetailColumn data, object context)
        {
            return true;
        }
    }

    public class ListViewDetailColumn
    {
        public ListViewDetailColumn(string name, string headerText)
        {
            Name = name;
            HeaderText = headerText;
            Visible = true;
            Width = 100;
        }

        public string Name { get; private set; }

        public string HeaderText { get; set; }

        public bool Visible { get; set; }

        public ListViewBestFitColumnMode AutoSizeMode { get; set; }

        internal int Width;

        internal RadListView Owner;

        // sizes the column to its widest text
        public void BestFit()
        {
            if (Owner != null)
                Owner.BestFit(this);
        }
    }

    public class ListViewDataItem
    {
        private readonly List<object> values;

        public ListViewDataItem(string text, string[] values)
        {
            Text = text;
            this.values = new List<object>(values);
        }

        public string Text { get; set; }

        internal RadListView Owner;

        public object this[string name]
        {
            get
            {
                int ix = Owner == null ? -1 : Owner.Columns.IndexOfName(name);
                return ix >= 0 && ix < values.Count ? values[ix] : null;
            }
            set
            {
                int ix = Owner.Columns.IndexOfName(name);
                while (values.Count <= ix)
                    values.Add(null);
                values[ix] = value;
                Owner.SyncRow(this);
            }
        }
    }

    public class ListViewColumnCollection : Collection<ListViewDetailColumn>
    {
        private readonly RadListView owner;

        internal ListViewColumnCollection(RadListView owner)
        {
            this.owner = owner;
        }

        internal int IndexOfName(string name)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].Name == name)
                    return i;
            return -1;
        }

        protected override void InsertItem(int index, ListViewDetailColumn item)
        {
            item.Owner = owner;
            base.InsertItem(index, item);
            owner.Rebuild();
        }
    }

    /// <summary>
    /// Only inserting and clearing redraw rows here; in Telerik, removing or replacing an item also
    /// updates its row.
    /// </summary>
    public class ListViewDataItemCollection : Collection<ListViewDataItem>
    {
        private readonly RadListView owner;

        internal ListViewDataItemCollection(RadListView owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, ListViewDataItem item)
        {
            item.Owner = owner;
            base.InsertItem(index, item);
            owner.InsertRow(index, item);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            owner.Rebuild();
        }
    }

    public class RadListView : Panel, ISupportInitialize
    {
        private class Cell
        {
            public DetailListViewDataCellElement Element;
            public FlowLayoutPanel Panel;
            public Label Label;
        }

        private readonly List<Label> headers = new List<Label>();
        private readonly List<List<Cell>> rows = new List<List<Cell>>();

        public RadListView()
        {
            AutoScroll = true;
            BorderStyle = BorderStyle.FixedSingle;
            Columns = new ListViewColumnCollection(this);
            Items = new ListViewDataItemCollection(this);
        }

        public event ListViewCellElementCreatingEventHandler CellCreating;

        /// <summary>
        /// The value is stored but ignored, and rows are always laid out as details, whereas
        /// Telerik switches between list, icon and details layouts.
        /// </summary>
        public ListViewType ViewType { get; set; }

        public int ItemSpacing { get; set; }

        /// <summary>
        /// The value is stored only, since this stub has no selection; Telerik selects each newly
        /// added item when it is true.
        /// </summary>
        public bool SelectLastAddedItem { get; set; }

        public ListViewColumnCollection Columns { get; private set; }

        public ListViewDataItemCollection Items { get; private set; }

        public void BeginInit() { }

        public void EndInit() { }

        private IEnumerable<ListViewDetailColumn> VisibleColumns()
        {
            foreach (ListViewDetailColumn column in Columns)
                if (column.Visible)
                    yield return column;
        }

        // all headers and rows anew, after a change of the columns or of the whole list
        internal void Rebuild()
        {
            SuspendLayout();
            foreach (Control c in headers)
                c.Dispose();
            headers.Clear();
            foreach (List<Cell> row in rows)
                foreach (Cell cell in row)
                    cell.Panel.Dispose();
            rows.Clear();
            foreach (ListViewDetailColumn column in VisibleColumns())
            {
                Label header = new Label { Text = column.HeaderText, TextAlign = ContentAlignment.MiddleLeft, BorderStyle = BorderStyle.FixedSingle };
                headers.Add(header);
                Controls.Add(header);
            }
            for (int i = 0; i < Items.Count; i++)
                rows.Add(CreateRow(Items[i]));
            Arrange();
            ResumeLayout();
        }

        internal void InsertRow(int index, ListViewDataItem item)
        {
            rows.Insert(index, CreateRow(item));
            Arrange();
        }

        // each visible column's cell element: made, offered to CellCreating, synchronized and shown
        private List<Cell> CreateRow(ListViewDataItem item)
        {
            List<Cell> row = new List<Cell>();
            DetailListViewVisualItem visualItem = new DetailListViewVisualItem(item);
            foreach (ListViewDetailColumn column in VisibleColumns())
            {
                // A new cell element is made and kept for every cell, so CellCreating runs once
                // per cell each time rows are built, unlike Telerik, which recycles cell elements
                // while scrolling.
                ListViewCellElementCreatingEventArgs args = new ListViewCellElementCreatingEventArgs(new DetailListViewDataCellElement(visualItem, column));
                if (CellCreating != null)
                    CellCreating(this, args);
                Cell cell = new Cell { Element = args.CellElement };
                cell.Element.Synchronize();
                cell.Panel = new FlowLayoutPanel { WrapContents = false, Margin = Padding.Empty };
                cell.Label = new Label { Text = cell.Element.Text, AutoSize = true, Anchor = AnchorStyles.Left };
                cell.Panel.Controls.Add(cell.Label);
                foreach (RadElement child in cell.Element.Children)
                {
                    RadButtonElement element = child as RadButtonElement;
                    if (element == null)
                        continue;
                    Button button = new Button { Text = element.Text, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = Padding.Empty };
                    button.Click += delegate { element.PerformClick(); };
                    cell.Panel.Controls.Add(button);
                }
                row.Add(cell);
                Controls.Add(cell.Panel);
            }
            return row;
        }

        internal void SyncRow(ListViewDataItem item)
        {
            int ix = Items.IndexOf(item);
            if (ix < 0 || ix >= rows.Count)
                return;
            foreach (Cell cell in rows[ix])
            {
                cell.Element.Synchronize();
                cell.Label.Text = cell.Element.Text;
            }
        }

        internal void BestFit(ListViewDetailColumn column)
        {
            int width = TextRenderer.MeasureText(column.HeaderText, Font).Width;
            int ix = new List<ListViewDetailColumn>(VisibleColumns()).IndexOf(column);
            if (ix >= 0)
                foreach (List<Cell> row in rows)
                    width = Math.Max(width, row[ix].Panel.PreferredSize.Width);
            column.Width = width + 8;
            Arrange();
        }

        private void Arrange()
        {
            int rowHeight = Font.Height + 12;
            List<ListViewDetailColumn> columns = new List<ListViewDetailColumn>(VisibleColumns());
            int x = AutoScrollPosition.X;
            for (int c = 0; c < columns.Count && c < headers.Count; c++)
            {
                headers[c].SetBounds(x, AutoScrollPosition.Y, columns[c].Width, rowHeight);
                int y = AutoScrollPosition.Y + rowHeight;
                foreach (List<Cell> row in rows)
                {
                    if (c < row.Count)
                        row[c].Panel.SetBounds(x, y, columns[c].Width, rowHeight);
                    y += rowHeight + ItemSpacing;
                }
                x += columns[c].Width;
            }
        }
    }
}
