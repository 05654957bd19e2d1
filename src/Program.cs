using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TableStructurePrint
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Runs the message loop on a SqlServerDB form; the application ends when that form
            // closes.
            Application.Run(new SqlServerDB());
        }


    }
}
