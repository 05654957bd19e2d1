using System;
using System.Windows.Forms;

namespace TableStructurePrint
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Runs the message loop on a SqlServerDB form, or on an OledbDB form when the first
            // argument is "oledb"; the application ends when that form closes.
            Application.Run(args.Length > 0 && args[0] == "oledb" ? (Form)new OledbDB() : new SqlServerDB());
        }


    }
}
