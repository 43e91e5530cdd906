// Stand-in for Telerik UI for WinForms: RadForm, RadButton, RadLabel, RadMessageBox and the theme,
// with only the members RemoteGate's mForm uses, built on System.Windows.Forms.
using System.ComponentModel;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    /// <summary>
    /// Imitates a few Telerik WinForms types on plain WinForms controls; themes, form shapes and
    /// the init calls do nothing here, and RadMessageBox shows the system MessageBox instead of
    /// Telerik's own themed dialog.
    /// </summary>
    public enum RadDropDownStyle { DropDown, DropDownList }

    public enum RadMessageIcon { None, Info, Question, Exclamation, Error }

    public class RootRadElement
    {
        // the theme's shape of the form: drawing only
        public bool ApplyShapeToControl { get; set; }
    }

    public static class RadMessageBox
    {
        private static readonly MessageBoxIcon[] icons = { MessageBoxIcon.None, MessageBoxIcon.Information, MessageBoxIcon.Question, MessageBoxIcon.Exclamation, MessageBoxIcon.Error };

        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            return Show(text, caption, buttons, RadMessageIcon.None);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icons[(int)icon]);
        }
    }
}

namespace Telerik.WinControls.Themes
{
    // a theme is drawing only
    public class VisualStudio2012LightTheme : Component
    {
    }
}

namespace Telerik.WinControls.UI
{
    public class RadForm : Form, ISupportInitialize
    {
        public RadForm()
        {
            RootElement = new RootRadElement();
        }

        public string ThemeName { get; set; }

        public RootRadElement RootElement { get; private set; }

        public void BeginInit() { }

        public void EndInit() { }
    }

    public class RadButton : Button, ISupportInitialize
    {
        public bool AllowShowFocusCues { get; set; }

        protected override bool ShowFocusCues
        {
            get { return AllowShowFocusCues && base.ShowFocusCues; }
        }

        public void BeginInit() { }

        public void EndInit() { }
    }

    public class RadLabel : Label, ISupportInitialize
    {
        public void BeginInit() { }

        public void EndInit() { }
    }
}
