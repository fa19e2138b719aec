using System;
using System.IO;
using System.Windows.Forms;

namespace tordeNex.Example
{
    /// <summary>
    /// Example: does the host's part for ScratchPanel, the Scratch bridge made for a host shell that
    /// is not part of this product. It holds the panel under its title, asks the panel before it
    /// closes and has the folder ready that the panel writes its firmware copy into.
    /// </summary>
    public class ScratchHost : Form
    {
        private readonly ScratchPanel panel = new ScratchPanel();

        public ScratchHost()
        {
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GartaviaWorld"));
            Text = panel.Tittle;
            ClientSize = panel.Size;
            Controls.Add(panel);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = !panel.CloseBox();
            base.OnFormClosing(e);
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ScratchHost());
        }
    }
}
