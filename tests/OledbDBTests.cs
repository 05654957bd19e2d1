/*
 * Runs xUnit tests that drive the OLE DB form against a new SQLite file for each test, reaching
 * its private fields and its dg_CellClick handler by reflection. The constructor creates three
 * tables: one keyed by an auto-increment column, one with no key, and one with a plain key and a
 * space in its name. It then shows the form, types a connection string naming the file into
 * txtCOnnectionString and clicks cmdConnect. Dispose closes the form and deletes the file, and the
 * assembly attribute stops the tests from running in parallel.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TableStructurePrint.Tests
{
    // Drives the OLE DB form as a user would, on an SQLite file standing in for the .mdb.
    public class OledbDBTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the file empty, and SQLite takes an empty file as an empty
        /// database, so the file already exists when the stub's connection, which fails on a
        /// missing file, opens it.
        /// </summary>
        readonly string file = Path.GetTempFileName();
        readonly OledbDB form = new OledbDB();

        public OledbDBTests()
        {
            using (SqliteConnection c = new SqliteConnection("Data Source=" + file))
            {
                c.Open();
                new SqliteCommand("create table Student (Id integer primary key autoincrement, Name varchar(50), Age int);"
                    + "create table Note (Body text, Written datetime);"
                    + "create table [Course List] (Code int primary key, Title varchar(50), Hours int)", c).ExecuteNonQuery();
            }
            form.Show();
            Get<TextBox>(form, "txtCOnnectionString").Text = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + file;
            Get<Button>(form, "cmdConnect").PerformClick();
        }

        public void Dispose()
        {
            form.Close();
            File.Delete(file);
        }

        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null, and
        /// GetValue then throws a NullReferenceException.
        /// </summary>
        internal static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        // Clicks the Gen Code button of the grid row that names the object, and returns the code box.
        internal static string GenCode(Form form, string name)
        {
            DataGridView dg = Get<DataGridView>(form, "dg");
            // Cells[1] holds the object's name and Cells[2] its kind, as ConnectListsTheTables
            // reads them; First throws if no row names the object.
            int row = dg.Rows.Cast<DataGridViewRow>().First(r => name.Equals(r.Cells[1].Value)).Index;
            form.GetType().GetMethod("dg_CellClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { dg, new DataGridViewCellEventArgs(0, row) });
            return Get<TextBox>(form, "t").Text;
        }

        [Fact]
        public void ConnectListsTheTables()
        {
            // Each row becomes "name:kind", for example "Student:Table", so one Contains checks
            // both cells.
            var rows = Get<DataGridView>(form, "dg").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value + ":" + r.Cells[2].Value);
            Assert.Contains("Student:Table", rows);
            Assert.Contains("Note:Table", rows);
        }

        [Fact]
        public void GenCodeOnKeyedTable()
        {
            // Id, declared integer primary key autoincrement, is expected as BigInt read with
            // Int64.Parse, and Age, an int, as Integer read with Int32.Parse, which are the types
            // the OleDbCommandBuilder stub gives long and int.
            string code = GenCode(form, "Student");
            Assert.Contains("OleDbCommand StudentSelect = new OleDbCommand(\"Select Id,Name,Age From Student WHERE Id=@Id\", con);\r\n"
                + "StudentSelect.Parameters.Add(\"@Id\",OleDbType.BigInt);\r\n"
                + "StudentSelect.Parameters[\"@Id\"].Value=Int64.Parse(txtId.Text);\r\n", code);
            Assert.Contains("StudentInsert.Parameters.Add(\"Name\",OleDbType.VarWChar);\r\n"
                + "StudentInsert.Parameters.Add(\"Age\",OleDbType.Integer);\r\n", code);
            Assert.Contains("StudentInsert.Parameters[\"Age\"].Value=Int32.Parse(txtAge.Text);\r\n", code);
            Assert.Contains("\"UPDATE Student SET Name = @Name, Age = @Age WHERE Id=@Id\", con);\r\n", code);
            Assert.EndsWith("StudentUpdate.Parameters[\"@Id\"].Value=Int64.Parse(txtId.Text);\r\n", code);
        }

        // A key that is not auto-increment is among the builder's parameters, and the name has a space.
        [Fact]
        public void GenCodeOnTableWithPlainKey()
        {
            string code = GenCode(form, "Course List");
            Assert.StartsWith("OleDbCommand Course ListSelect = new OleDbCommand(\"Select Code,Title,Hours From Course List WHERE Code=@Code\", con);\r\n"
                + "Course ListSelect.Parameters.Add(\"@Code\",OleDbType.Integer);\r\n", code);
            Assert.Contains("Course ListInsert.Parameters.Add(\"Hours\",OleDbType.Integer);\r\n", code);
            Assert.Contains("Course ListInsert.Parameters[\"Hours\"].Value=Int32.Parse(txtHours.Text);\r\n", code);
            Assert.Contains("Hours = @Hours WHERE Code=@Code\", con);\r\n", code);
            Assert.EndsWith("Course ListUpdate.Parameters[\"Hours\"].Value=Int32.Parse(txtHours.Text);\r\n"
                + "Course ListUpdate.Parameters[\"@Code\"].Value=Int32.Parse(txtCode.Text);\r\n", code);
        }

        [Fact]
        public void GenCodeOnKeylessTable()
        {
            string code = GenCode(form, "Note");
            Assert.StartsWith("OleDbCommand NoteSelect = new OleDbCommand(\"Select Body,Written From Note\", con);\r\n", code);
            Assert.Contains("NoteInsert.Parameters[\"Written\"].Value=DateTime.Parse(txtWritten.Text);\r\n", code);
            // With no primary key, the code still holds a select with no WHERE and an insert, and
            // it ends with an error comment in place of the update.
            Assert.EndsWith("//Error -> Can not generate Update command for table without Primary key", code);
        }

        [Fact]
        public void ClosingTheFormClosesTheConnection()
        {
            IDbConnection con = Get<IDbConnection>(form, "con");
            Assert.Equal(ConnectionState.Open, con.State);
            form.Close();
            Assert.Equal(ConnectionState.Closed, con.State);
        }
    }
}
