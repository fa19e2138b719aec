using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace tordeNex
{
    static class Program
    {
        /// <summary>
        /// Runs the main window in the language saved in the settings.
        /// </summary>
        [STAThread]
        static void Main()
        {
            CultureInfo culture = new CultureInfo(tordeNexSet.Default.Language);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            Application.EnableVisualStyles();
            Application.Run(new tordeNex());
        }
    }
}
