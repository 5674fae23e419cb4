/*
 * The updater's start: runs MainForm until its window closes.
 */
using System;
using System.Windows.Forms;

namespace PF1_FUD
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
