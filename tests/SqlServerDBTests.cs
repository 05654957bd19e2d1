/*
 * Tests the SQL Server form by the code text it generates. xUnit builds a new instance for each
 * test, so every test gets its own form: the constructor shows it, enters a connection string and
 * connects, and Dispose closes it. The Get and GenCode helpers come from OledbDBTests through the
 * static using. The tests match exact CRLF-separated output for a keyed table, a keyless table and
 * a stored procedure.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TableStructurePrint.Tests.OledbDBTests;

namespace TableStructurePrint.Tests
{
    // Drives the SQL Server form against the stand-in of stubs/SqlServer, on the fixture tests/Student.sql.
    public class SqlServerDBTests : IDisposable
    {
        readonly SqlServerDB form = new SqlServerDB();

        public SqlServerDBTests()
        {
            // Showing the form first matters because PerformClick raises Click only when the
            // button can be selected, which needs a visible form.
            form.Show();
            Get<TextBox>(form, "txtCOnnectionString").Text = "Data Source=localhost;Database=Student;User Id=student;Password=Student-pw1";
            // Every test relies on this connect having filled the grid with the database's tables
            // and procedures.
            Get<Button>(form, "cmdConnect").PerformClick();
        }

        public void Dispose()
        {
            form.Close();
        }

        [Fact]
        public void ConnectListsTablesAndProcedures()
        {
            // Each row becomes "name:type" from cells 1 and 2, for example "Note:Table". The rows
            // are sorted so the check does not depend on load order.
            var rows = Get<DataGridView>(form, "dg").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value + ":" + r.Cells[2].Value).OrderBy(r => r);
            Assert.Equal(new[] { "GetStudentName:PROCEDURE", "Note:Table", "Student:Table" }, rows);
        }

        [Fact]
        public void GenCodeOnKeyedTable()
        {
            string code = GenCode(form, "Student");
            // With a key, Select filters on Id, and the Id parameter is typed Int and filled with
            // Int32.Parse.
            Assert.StartsWith("SqlCommand StudentSelect = new SqlCommand(\"Select Id,Name,Fee,Born From Student WHERE Id=@Id\", con);\r\n"
                + "StudentSelect.Parameters.Add(\"@Id\",SqlDbType.Int);\r\n"
                + "StudentSelect.Parameters[\"@Id\"].Value=Int32.Parse(txtId.Text);\r\n", code);
            // Insert leaves out the key column Id and adds one typed parameter per remaining
            // column.
            Assert.Contains("SqlCommand StudentInsert = new SqlCommand(\"INSERT INTO [Student] ([Name], [Fee], [Born]) VALUES (@Name, @Fee, @Born)\", con);\r\n"
                + "StudentInsert.Parameters.Add(\"@Name\",SqlDbType.VarChar);\r\n"
                + "StudentInsert.Parameters.Add(\"@Fee\",SqlDbType.Decimal);\r\n"
                + "StudentInsert.Parameters.Add(\"@Born\",SqlDbType.Date);\r\n", code);
            Assert.Contains("SqlCommand StudentUpdate = new SqlCommand(\"UPDATE [Student] SET [Name] = @Name, [Fee] = @Fee, [Born] = @Born WHERE Id=@Id\", con);\r\n", code);
            // The key parameter @Id comes after the last SET column, @Born.
            Assert.Contains("StudentUpdate.Parameters.Add(\"@Born\",SqlDbType.Date);\r\n"
                + "StudentUpdate.Parameters.Add(\"@Id\",SqlDbType.Int);\r\n", code);
            Assert.EndsWith("StudentUpdate.Parameters[\"@Born\"].Value=DateTime.Parse(txtBorn.Text);\r\n"
                + "StudentUpdate.Parameters[\"@Id\"].Value=Int32.Parse(txtId.Text);\r\n", code);
        }

        [Fact]
        public void GenCodeOnKeylessTable()
        {
            string code = GenCode(form, "Note");
            // Without a key, Select has no WHERE clause and no parameters, so a blank line follows
            // it directly.
            Assert.StartsWith("SqlCommand NoteSelect = new SqlCommand(\"Select Body,Written,Score From Note\", con);\r\n\r\n"
                + "SqlCommand NoteInsert = new SqlCommand(\"INSERT INTO [Note] ([Body], [Written], [Score]) VALUES (@Body, @Written, @Score)\", con);\r\n", code);
            Assert.Contains("NoteInsert.Parameters[\"@Body\"].Value=txtBody.Text;\r\n", code);
            // Text columns take the box text as it is, while Score is parsed with Double.Parse.
            Assert.Contains("NoteInsert.Parameters[\"@Score\"].Value=Double.Parse(txtScore.Text);\r\n", code);
            // The Update is replaced by a comment line, and the output ends there without a
            // trailing CRLF.
            Assert.EndsWith("\r\n//Error -> Can not generate Update command for table without Primary key", code);
        }

        [Fact]
        public void GenCodeOnProcedure()
        {
            // The VarChar parameter carries its size of 50. The output parameter gets a Direction
            // instead of a value.
            Assert.Equal("SqlCommand GetStudentNameProc = new SqlCommand(\"GetStudentName\", con);\r\n"
                + "GetStudentNameProc.CommandType = CommandType.StoredProcedure;\r\n"
                + "GetStudentNameProc.Parameters.Add(\"@StudentId\",SqlDbType.Int);\r\n"
                + "GetStudentNameProc.Parameters.Add(\"@StudentName\",SqlDbType.VarChar,50);\r\n\r\n"
                + "GetStudentNameProc.Parameters[\"@StudentId\"].Value=Int32.Parse(txtStudentId.Text);\r\n"
                + "GetStudentNameProc.Parameters[\"@StudentName\"].Direction = ParameterDirection.Output;\r\n", GenCode(form, "GetStudentName"));
        }
    }
}
