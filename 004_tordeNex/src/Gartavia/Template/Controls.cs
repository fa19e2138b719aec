/*
 * Four empty subclasses of WinForms controls, so each behaves exactly as Button, NumericUpDown,
 * GroupBox and TextBox.
 */
using System.Windows.Forms;

namespace Gartavia.Template.Controls
{
    public class GartaviaButton : Button
    {
    }

    public class GartaviaNumericUpDown : NumericUpDown
    {
    }

    public class GartaviaGroupBox : GroupBox
    {
    }

    public class GartaviaTextBox : TextBox
    {
    }
}
