/*
 * Connects to a SQL Server database from a typed connection string and lists its tables and
 * routines in a grid. When a row's button is clicked, it writes C# source into the multiline text
 * box that declares SqlCommand objects with their parameters and value assignments.
 * cmdConnect_Click opens the shared con field and fills the grid through ShowTables. dg_CellClick
 * reads the row's name, type and schema and calls PrepareCommandCode once per command kind, which
 * derives commands and parameters from the live database through SqlCommandBuilder. GetParseCode
 * turns each input parameter into a text-box expression using the DataTypes map that Form1_Load
 * fills.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace TableStructurePrint
{
    public partial class SqlServerDB : Form
    {

        public SqlServerDB()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns generated source rather than running anything: a declaration naming the variable
        /// as table name plus commandType (Student and Insert give StudentInsert), then
        /// Parameters.Add lines, then a blank line and value lines. Every path uses con, and Proc
        /// needs it open because DeriveParameters queries the server.
        /// </summary>
        private string PrepareCommandCode(string tableName, string commandType, string schema)
        {
            DataTable datatable = new DataTable(tableName);
            SqlDataAdapter da = null;
            SqlCommand cm = null;
            string code = null;
            string pmCode = null;
            // pmValueCode starts as a newline, so a blank line separates the Parameters.Add lines
            // from the value lines; the Select path overwrites it.
            string pmValueCode = "\r\n";
            tableName = datatable.TableName;
            SqlCommandBuilder builder = new SqlCommandBuilder();
            if (commandType.Equals("Proc"))
            {
                cm = new SqlCommand(tableName, con);
                cm.CommandType = CommandType.StoredProcedure;
                da = new SqlDataAdapter();
                da.InsertCommand = cm;
                builder.DataAdapter = da;
                SqlCommandBuilder.DeriveParameters(cm);
                // DeriveParameters lists the routine's return value as @RETURN_VALUE; it is
                // dropped so no code is generated for it, and the name lookup expects that entry
                // to be present.
                cm.Parameters.Remove(cm.Parameters["@RETURN_VALUE"]);
            }
            else
            {
                // The schema and table names are wrapped in brackets with any ']' doubled, so names
                // with spaces or a closing bracket still parse, and a table outside the user's
                // default schema is found; TOP 1 keeps the query cheap because only the schema is
                // read.
                da = new SqlDataAdapter("Select Top 1 * from [" + schema.Replace("]", "]]") + "].[" + tableName.Replace("]", "]]") + "]", con);
                // Fills datatable's columns, PrimaryKey and Unique flags without reading rows; the
                // Select and Update paths below read that key information.
                da.FillSchema(datatable, SchemaType.Source);

                builder.DataAdapter = da;

                if (commandType.Equals("Update"))
                {
                    try
                    {
                        // With true, parameters are named after columns: @Name for new values,
                        // @Original_Name and @IsNull_Name for the concurrency check. A select
                        // without key columns makes this throw InvalidOperationException, and the
                        // error text becomes the whole result.
                        cm = builder.GetUpdateCommand(true);
                    }
                    catch (Exception e)
                    {   
                        String message = null;
                        if (e is InvalidOperationException)
                        {
                            message = "//Error -> Can not generate Update command for table without Primary key";
                        }
                        else
                            message = "//Error generating Update command -> " + e.Message;
                        return message;
                    }

                }
                else if (commandType.Equals("Insert"))
                    cm = builder.GetInsertCommand(true);
                if (commandType.Equals("Select")){
                    string columns = null; 
                    DataColumn keycol = null;
                    foreach (DataColumn dc in datatable.Columns)
                    {
                        
                        // The separator is null before the first column and concatenating null
                        // adds nothing, so columns Id and Name give "Id,Name".
                        columns = columns + (columns == null ? null : ",") + dc.ColumnName;
                        
                        // FillSchema sets Unique for a single-column key or unique constraint, not
                        // for each column of a composite key; if several columns qualify, the last
                        // one is used.
                        if (dc.Unique)
                            keycol = dc;
                    }
                    // The statement uses the bare table name, without the schema or brackets of
                    // the schema query, e.g. "Select Id,Name From Student WHERE Id=@Id".
                    columns = "Select " + columns + " From " + tableName;
                                     
                    if (keycol != null)
                        columns = columns + " WHERE " + keycol.ColumnName + "=@"+keycol.ColumnName; 
                    
                    code = "SqlCommand " + tableName + commandType + " = new SqlCommand(\"" + columns + "\", con);\r\n";
                    if (keycol != null)
                    {
                        // The key parameter's SqlDbType comes from the delete command, whose WHERE
                        // holds every key column as "@Original_" plus the column name; the insert
                        // command leaves identity columns out.
                        SqlParameter keypm = new SqlParameter("@" + keycol.ColumnName, builder.GetDeleteCommand(true).Parameters["@Original_" + keycol.ColumnName].SqlDbType);
                        pmCode = tableName + commandType + ".Parameters.Add(\"@" + keycol.ColumnName + "\",SqlDbType." + keypm.SqlDbType + ");\r\n";
                        pmValueCode = tableName + commandType + ".Parameters[\"@" + keycol.ColumnName + "\"].Value=" + GetParseCode(keypm) + ";\r\n";
                        code = code + pmCode + pmValueCode;
                    }
                    return code;
                }       
            }
            

            // For Insert this is the builder's INSERT text with one @Column parameter per inserted
            // column; for Proc it is the routine name given to cm.
            code = cm.CommandText;
            if (commandType.Equals("Update"))
            {
                // The generated UPDATE text is cut just after "WHERE ", and the first key column's
                // condition takes the place of the builder's original-value conditions; this
                // assumes the builder's text contains "WHERE ", which holds because
                // GetUpdateCommand has already succeeded. An identity key is not set, so its
                // parameter is added here, typed as its original-value parameter.
                DataColumn keycol = datatable.PrimaryKey[0];
                // Example: "UPDATE [Student] SET [Name] = @Name WHERE (([Id] = @Original_Id) AND
                // ...)" becomes "UPDATE [Student] SET [Name] = @Name WHERE Id=@Id". Only
                // PrimaryKey[0] is used, so a composite key contributes its first column alone.
                code = code.Substring(0, code.IndexOf("WHERE ") + 6) + keycol.ColumnName + "=@" + keycol.ColumnName;
                // A key column that is not identity already has its @Name parameter from the SET
                // clause, so the key parameter appears once in the generated Add lines.
                if (!cm.Parameters.Contains("@" + keycol.ColumnName))
                    cm.Parameters.Add("@" + keycol.ColumnName, cm.Parameters["@Original_" + keycol.ColumnName].SqlDbType);
            }
            code = "SqlCommand " + tableName + commandType + " = new SqlCommand(\"" + code + "\", con);\r\n";
            // For the other types pmCode is still null here, so the Add lines start the string.
            if (commandType.Equals("Proc"))
                pmCode = tableName + commandType + ".CommandType = CommandType.StoredProcedure;\r\n";
            foreach (SqlParameter para in cm.Parameters)
            {
                // Skips the builder's @Original_ and @IsNull_ parameters, which the rewritten
                // Update WHERE no longer references. A Size of 0 is left out, so an Int key gives
                // Parameters.Add("@Id",SqlDbType.Int) while sized types get a trailing size
                // argument.
                if (para.ParameterName.IndexOf("@Original_") == -1 && para.ParameterName.IndexOf("@IsNull_") == -1)
                {
                    pmCode = pmCode + tableName + commandType + ".Parameters.Add(\"" + para.ParameterName + "\",SqlDbType." + para.SqlDbType + (para.Size == 0 ? null : "," + para.Size) + ");\r\n";

                }
            }
            foreach (SqlParameter para in cm.Parameters)
            {
                if (para.ParameterName.IndexOf("@Original_") == -1 && para.ParameterName.IndexOf("@IsNull_") == -1)
                {
                    // Input parameters get a value read from a text box; every other direction,
                    // including the InputOutput that DeriveParameters reports for procedure OUTPUT
                    // parameters, is written as Output.
                    if (para.Direction == ParameterDirection.Input)
                        pmValueCode = pmValueCode + tableName + commandType + ".Parameters[\"" + para.ParameterName + "\"].Value=" + GetParseCode(para) + ";\r\n";
                    else
                        pmValueCode = pmValueCode + tableName + commandType + ".Parameters[\"" + para.ParameterName + "\"].Direction = ParameterDirection.Output;\r\n";
                }
            }


            return code + pmCode + pmValueCode;
        }

        private string GetParseCode(SqlParameter pm)
        {
            string pvalue = pm.ParameterName.Substring(1);
            pvalue = "txt" + pvalue.Substring(0,1).ToUpper() + pvalue.Substring(1) + ".Text";
            // Any type name containing "Char", and any other type DataTypes maps to String, stays as
            // raw text; other types are wrapped in Parse only when DataTypes maps them, otherwise
            // the text expression is used as is.
            if (pm.SqlDbType.ToString().IndexOf("Char") == -1)
            {
                if (DataTypes.ContainsKey(pm.SqlDbType.ToString()) && DataTypes[pm.SqlDbType.ToString()] != "String")
                {
                    pvalue = DataTypes[pm.SqlDbType.ToString()] + ".Parse(" + pvalue + ")";
                }
            }
            return pvalue;
        }

        /// <summary>
        /// Keys are SqlDbType member names as ToString returns them, values the .NET type names
        /// written before ".Parse"; it is empty until Form1_Load runs, and unlisted types get the
        /// raw text expression.
        /// </summary>
        private Dictionary<string, string> DataTypes = new Dictionary<string, string>();


        /// <summary>
        /// Runs once through the Load event; Dictionary.Add throws on a repeated key, so each
        /// SqlDbType name must appear once.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            DataTypes.Add("BigInt", "Int64");
            DataTypes.Add("VarBinary", "Byte[]");
            DataTypes.Add("Bit", "Boolean");
            DataTypes.Add("Char", "String");
            DataTypes.Add("Date", "DateTime");
            DataTypes.Add("DateTime", "DateTime");
            DataTypes.Add("DateTime2", "DateTime");
            DataTypes.Add("DateTimeOffset", "DateTimeOffset");
            DataTypes.Add("Decimal", "Decimal");
            DataTypes.Add("Float", "Double");
            DataTypes.Add("Binary", "Byte[]");
            DataTypes.Add("Int", "Int32");
            DataTypes.Add("Money", "Decimal");
            DataTypes.Add("NChar", "String");
            DataTypes.Add("NText", "String");
            DataTypes.Add("NVarChar", "String");
            DataTypes.Add("Real", "Single");
            DataTypes.Add("Timestamp", "Byte[]");
            DataTypes.Add("SmallInt", "Int16");
            DataTypes.Add("SmallMoney", "Decimal");
            DataTypes.Add("Text", "String");
            DataTypes.Add("Time", "TimeSpan");
            DataTypes.Add("TinyInt", "Byte");
        }

        /// <summary>
        /// Closes the shared connection if cmdConnect_Click ever created one.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (con != null) con.Close();
        }

        private void cmdConnect_Click(object sender, EventArgs e)
        {
            // Closing the previous connection first means reconnecting with a new string does not
            // leave the old one open.
            if (con != null) con.Close();
            con = new SqlConnection(txtCOnnectionString.Text);
            // Any failure in Open or in reading the schema ends in the same message box; if Open
            // fails, the grid keeps the rows from the last successful connection.
            try
            {
                con.Open();
                da = new SqlDataAdapter();
                ShowTables(ref con);

            }
            catch
            {
                MessageBox.Show("Connection Error", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }
     
        private void ShowTables(ref SqlConnection con)
        {
            // Each row of the Tables collection gives TABLE_SCHEMA and TABLE_NAME; every row is
            // labelled "Table" whatever its TABLE_TYPE.
            DataTable  dtable = con.GetSchema("Tables");
            dg.Rows.Clear();
            foreach (DataRow dr in dtable.Rows)
            {
                int r = dg.Rows.Add();
                
                dg.Rows[r].Cells["ColGenCode"].Value = "Gen Code";
                dg.Rows[r].Cells["ColObjectName"].Value = dr["TABLE_NAME"];
                // The schema rides in the Tag so dg_CellClick can pass it to the bracketed Select
                // Top 1 query.
                dg.Rows[r].Cells["ColObjectName"].Tag = dr["TABLE_SCHEMA"];
                dg.Rows[r].Cells["ColObjectType"].Value = "Table";
            }
            dtable = con.GetSchema("Procedures");
            foreach (DataRow dr in dtable.Rows)
            {
                // Routines whose names start with sp_ or fn_ are left out; kept rows show
                // ROUTINE_TYPE and get no schema Tag, and since their type is not "Table" they go
                // to the Proc path.
                if (!dr["SPECIFIC_NAME"].ToString().StartsWith("sp_") && !dr["SPECIFIC_NAME"].ToString().StartsWith("fn_"))
                {
                    int r = dg.Rows.Add();

                    dg.Rows[r].Cells["ColGenCode"].Value = "Gen Code";
                    dg.Rows[r].Cells["ColObjectName"].Value = dr["SPECIFIC_NAME"];
                    dg.Rows[r].Cells["ColObjectType"].Value = dr["ROUTINE_TYPE"];
                }
            }
            
        }

        private void dg_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (e.Control is Button)
            {
                MessageBox.Show(dg.CurrentCell.RowIndex.ToString());
            }
        }

        private void dg_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only the button column acts; the header row has index -1 and is ignored.
            if (e.ColumnIndex == ColGenCode.Index && e.RowIndex >= 0)
            {
                string name;
                string type;
                string code = null ;
                int ri = e.RowIndex;
                name = dg.Rows[ri].Cells["ColObjectName"].Value.ToString();
                type = dg.Rows[ri].Cells["ColObjectType"].Value.ToString();
                // The schema is kept in the name cell's Tag; procedure rows have none.
                string schema = Convert.ToString(dg.Rows[ri].Cells["ColObjectName"].Tag);
                // Tables get three blocks, Select, Insert and Update, joined by blank lines; an
                // Update error line just ends the text. Every other type, functions included, is
                // generated as a stored-procedure call.
                if (type.Equals("Table"))
                {
                    code = PrepareCommandCode(name, "Select", schema);
                    code = code + "\r\n" + PrepareCommandCode(name, "Insert", schema);
                    code = code + "\r\n" + PrepareCommandCode(name, "Update", schema);
                }
                else
                {
                    code = PrepareCommandCode(name, "Proc", schema);
                }
                t.Text=code;
            }
            
        }
            
    }
}
