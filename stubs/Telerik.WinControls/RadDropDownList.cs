// Stand-in for Telerik UI for WinForms: RadDropDownList, a ComboBox that raises VisualListItemFormatting
// for each list item it draws, with only the members RemoteGate's mForm uses.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// Imitates Telerik's RadDropDownList on an owner-drawn ComboBox that raises
    /// VisualListItemFormatting before drawing each item's text.
    /// </summary>
    public delegate void VisualListItemFormattingEventHandler(object sender, VisualItemFormattingEventArgs args);

    public class RadListVisualItem
    {
        public Font Font { get; set; }
    }

    public class VisualItemFormattingEventArgs
    {
        public VisualItemFormattingEventArgs(RadListVisualItem visualItem)
        {
            VisualItem = visualItem;
        }

        public RadListVisualItem VisualItem { get; private set; }
    }

    public class RadListDataItem
    {
        public RadListDataItem(string text, object value)
        {
            Text = text;
            Value = value;
        }

        public string Text { get; private set; }

        public object Value { get; private set; }
    }

    public class RadDropDownList : ComboBox, ISupportInitialize
    {
        public RadDropDownList()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        public event VisualListItemFormattingEventHandler VisualListItemFormatting;

        public new RadDropDownStyle DropDownStyle
        {
            get { return base.DropDownStyle == ComboBoxStyle.DropDownList ? RadDropDownStyle.DropDownList : RadDropDownStyle.DropDown; }
            set { base.DropDownStyle = value == RadDropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        }

        // Text is the display member, Value the value member of the selected item
        public new RadListDataItem SelectedItem
        {
            // Each read builds a new RadListDataItem, so two reads never give the same object,
            // unlike Telerik, where SelectedItem is the item held in Items.
            get { return SelectedIndex < 0 ? null : new RadListDataItem(GetItemText(base.SelectedItem), SelectedValue); }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                RadListVisualItem item = new RadListVisualItem { Font = e.Font };
                if (VisualListItemFormatting != null)
                    VisualListItemFormatting(this, new VisualItemFormattingEventArgs(item));
                TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), item.Font, e.Bounds, e.ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }

        public void BeginInit() { }

        public void EndInit() { }
    }
}
