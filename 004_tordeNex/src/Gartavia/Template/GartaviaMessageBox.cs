/*
 * Passes text, caption, buttons and icon unchanged to MessageBox.Show and returns the button the
 * user pressed.
 */
using System.Windows.Forms;

namespace Gartavia.Template
{
    public static class GartaviaMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
