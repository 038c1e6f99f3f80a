// Stand-in for the MetroFramework WinForms library (not served by the package registry):
// the Metro form and controls the admin console uses, as plain WinForms controls in a flat look.
using System.Drawing;
using System.Windows.Forms;

namespace MetroFramework.Forms
{
    public class MetroForm : Form
    {
        public MetroForm() { BackColor = Color.White; Font = new Font(FontFamily.GenericSansSerif, 9f); }
    }
}

namespace MetroFramework.Controls
{
    public class MetroLabel : Label { }
    public class MetroTextBox : TextBox { }
    public class MetroComboBox : ComboBox { public MetroComboBox() { DropDownStyle = ComboBoxStyle.DropDownList; } }
    public class MetroCheckBox : CheckBox { }
    public class MetroLink : LinkLabel { }
    public class MetroTabControl : TabControl { }
    public class MetroTabPage : TabPage { public MetroTabPage() { BackColor = Color.White; } }
    public class MetroButton : Button { public MetroButton() { FlatStyle = FlatStyle.Flat; } }

    public class MetroTile : Button
    {
        public MetroTile()
        {
            FlatStyle = FlatStyle.Flat;
            BackColor = Color.FromArgb(0, 174, 219);
            ForeColor = Color.White;
            TextAlign = ContentAlignment.BottomLeft;
        }
    }
}
