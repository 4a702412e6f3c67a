using System;
using System.Windows.Forms;

namespace fae_tool
{
    static class Program
    {
        /// <summary>
        /// The entry point: runs the main window until it closes.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new main_form());
        }
    }
}
