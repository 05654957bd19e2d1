/*
 * Connects to a database through OLE DB with the connection string typed into the form and lists
 * its tables in a grid. A click on a row's button cell produces C# source text, shown in the
 * output text box, that declares OleDbCommand objects for a select, an insert and an update on
 * that table, or for a stored procedure, with their Parameters.Add lines and value lines. The
 * value lines parse text boxes named "txt" plus the column name. The shared connection is opened
 * by the Connect click and used by the table listing and the code generator. The DataTypes table
 * must be filled by the Load handler before any code is generated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace TableStructurePrint
{
    public class OledbDB : Form
    {
        /// <summary>
        /// The one open connection, used for listing tables and for reading schemas. Each Connect
        /// click replaces it, and it is closed when the form closes.
        /// </summary>
        System.Data.OleDb.OleDbConnection con;
        System.Data.OleDb.OleDbDataAdapter da;
        System.Data.OleDb.OleDbCommand cmd;

        private System.Windows.Forms.DataGridViewTextBoxColumn ColObjectName;
        private System.Windows.Forms.DataGridViewButtonColumn ColGenCode;
        private System.Windows.Forms.DataGridView dg;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColObjectType;
        private System.Windows.Forms.Button cmdConnect;
        private System.Windows.Forms.TextBox txtCOnnectionString;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox t;
        private System.Windows.Forms.ListBox L1;

        /// <summary>
        /// Keys are the type names written after "OleDbType." in generated code. Values are CLR
        /// type names, matched against DataColumn.DataType.Name. Several keys share a value, such
        /// as "String", so a lookup by value is ambiguous.
        /// </summary>
        Dictionary<string, string> DataTypes = new Dictionary<string, string>();

        private System.ComponentModel.IContainer components = null;

        public OledbDB()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns generated C# text for commandType "Select", "Insert", "Update" or "Proc". The
        /// text is a declaration line, then the Parameters.Add lines, then the lines that set
        /// values. For Insert and Update, OleDbCommandBuilder builds the SQL from the schema, while
        /// Select is written by hand and returns early.
        /// </summary>
        string PrepareCommandCode(string tableName, string commandType)
        {
            DataTable dt = new DataTable(tableName);
            System.Data.OleDb.OleDbDataAdapter da = null;
            System.Data.OleDb.OleDbCommand cm = null;
            string code = null;
            string pmCode = null;
            // The leading line break leaves a blank line between the Add lines and the value
            // lines. The Select branch overwrites it, so it gets no blank line.
            string pmValueCode = "\r\n";
            DataColumn pk = null;
            tableName = dt.TableName;
            System.Data.OleDb.OleDbCommandBuilder bd = new System.Data.OleDb.OleDbCommandBuilder();
            if (commandType.Equals("Proc"))
            {
                // For a procedure, the command text is its name, and DeriveParameters asks the
                // provider for its parameters. The return value entry is removed so it gets no
                // generated lines.
                cm = new System.Data.OleDb.OleDbCommand(tableName, con);
                cm.CommandType = CommandType.StoredProcedure;
                da = new System.Data.OleDb.OleDbDataAdapter();
                da.InsertCommand = cm;
                bd.DataAdapter = da;
                System.Data.OleDb.OleDbCommandBuilder.DeriveParameters(cm);
                cm.Parameters.Remove(cm.Parameters["@RETURN_VALUE"]);
            }
            else
            {
                
                // Only the schema is needed, and FillSchema reads no rows. The brackets keep a
                // name with spaces whole.
                da = new System.Data.OleDb.OleDbDataAdapter("Select Top 1 * from [" + tableName + "]", con);
                // SchemaType.Source brings in the key, Unique and AutoIncrement settings that the
                // builder and the key handling below depend on.
                da.FillSchema(dt, SchemaType.Source);
                bd.DataAdapter = da;
                if (commandType.Equals("Update"))
                {
                    try
                    {
                        // Passing true makes the builder name parameters after columns, which the
                        // "@Original_" and "@IsNull_" filters below rely on.
                        cm = bd.GetUpdateCommand(true);
                    }
                    catch(Exception e)
                    {
                        string message = null;
                        // The builder throws InvalidOperationException when the schema has no key
                        // information. The error is returned as a comment line, so the Select and
                        // Insert sections still appear in the output.
                        if (e is System.InvalidOperationException)
                            message = "//Error -> Can not generate Update command for table without Primary key";
                        else
                            message = "//Error generating Update command -> " + e.Message;
                        return message;
                    }
                }
                else if (commandType.Equals("Insert"))
                    cm = bd.GetInsertCommand(true);

                if(commandType.Equals("Select"))
                {

                    string columns = null;
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // columns starts as null, so the first column gets no leading comma.
                        // Columns Id and Name give "Id,Name".
                        columns += ((columns == null) ? null : ",") + dc.ColumnName;
                        // Each unique column overwrites pk, so the last one in column order
                        // becomes the WHERE key.
                        if (dc.Unique)
                            pk = dc;
                    }
                    columns = "Select " + columns + " From " + tableName;

                    if (pk != null)
                        columns += " WHERE " + pk.ColumnName + "=@" + pk.ColumnName;

                    code = "OleDbCommand " + tableName + commandType + " = new OleDbCommand(\"" + columns + "\", con);\r\n";

                    if (pk != null)
                    {
                        string pmType;
                        if(DataTypes.ContainsValue(pk.DataType.Name))
                        {
                            // Several keys share one value, so the first match in enumeration
                            // order is used. For Int32 only "Integer" matches.
                            pmType = DataTypes.FirstOrDefault(x => x.Value == pk.DataType.Name).Key;
                        }
                        else
                        {
                            // Written into the output as OleDbType.Unknown.
                            pmType = "Unknown";
                        }
                        pmCode = tableName + commandType + ".Parameters.Add(\"@" + pk.ColumnName + "\",OleDbType." + pmType + ");\r\n";
                        // A key "id" of type Int32 gives "Int32.Parse(txtId.Text)".
                        pmValueCode = tableName + commandType + ".Parameters[\"@" + pk.ColumnName + "\"].Value=" + GetParseCode(pk) + ";\r\n";
                        code += pmCode + pmValueCode;
                    }
                    return code;
                }
            }
            code = cm.CommandText;

            // An auto-increment primary key column is not counted, because the builder leaves it
            // out and the loops below emit one parameter per column the builder sets.
            int paramCount = dt.Columns.Count;

            // Only the first key column is used, both for the count and for the Update condition.
            DataColumn[] dcs = dt.PrimaryKey;
            if (dcs.Length > 0)
            {
                pk = dcs[0];
                if (pk.AutoIncrement)
                    paramCount--;
            }
            if (commandType.Equals("Update"))
            {
                // Keeps the text up to and including "WHERE " (6 characters) and puts the key
                // condition in place of the builder's original-value conditions, so
                // "UPDATE T SET a=? WHERE (...)" becomes "UPDATE T SET a=? WHERE Id=@Id".
                code = code.Substring(0, code.IndexOf("WHERE ") + 6) + ((pk == null) ? null : pk.ColumnName + "=@" + pk.ColumnName);
            }

            // The builder's or procedure's command text is placed between quotes unchanged.
            code = "OleDbCommand " + tableName + commandType + " = new OleDbCommand(\"" + code + "\", con);\r\n";
            // For other command types pmCode is still null here, and concatenating null adds
            // nothing.
            if (commandType.Equals("Proc"))
                pmCode = tableName + commandType + ".CommandType = CommandType.StoredProcedure;\r\n";

            // The index counts every parameter, including skipped original-value ones, and stops
            // after paramCount. For an Insert on Id (auto-increment key), Name and Age, paramCount
            // is 2, and the parameters Name and Age each get one line.
            int i = 0;
            foreach (System.Data.OleDb.OleDbParameter pm in cm.Parameters)
            {
                if (i == paramCount)
                {
                    break;
                }
                if (pm.ParameterName.IndexOf("@Original_") == -1 && pm.ParameterName.IndexOf("@IsNull_") == -1)
                {
                    // Parameters are added under the bare column name, while the key goes under
                    // "@" plus its name. The size is appended only when it is not zero, as in
                    // ",50".
                    pmCode += tableName + commandType + ".Parameters.Add(\"" + pm.SourceColumn + "\",OleDbType." + pm.OleDbType + ((pm.Size == 0) ? null : ("," + pm.Size)) + ");\r\n";
                }
                i++;

            }
            i = 0;
            foreach (System.Data.OleDb.OleDbParameter pm in cm.Parameters)
            {
                if (i == paramCount)
                {
                    break;
                }
                if (pm.ParameterName.IndexOf("@Original_") == -1 && pm.ParameterName.IndexOf("@IsNull_") == -1)
                {
                    // Input parameters get a value parsed from their text box. Any other direction
                    // is marked Output instead.
                    if (pm.Direction == ParameterDirection.Input)
                    {
                        pmValueCode += tableName + commandType + ".Parameters[\"" + pm.SourceColumn + "\"].Value=" + GetParseCode(dt.Columns[pm.SourceColumn]) + ";\r\n";

                    }
                    else
                    {
                        pmValueCode += tableName + commandType + ".Parameters[\"" + pm.SourceColumn + "\"].Direction = ParameterDirection.Output;\r\n";
                    }
                }
                i++;

            }
            // The key parameter is added last, after the SET parameters, for the key condition
            // put in above.
            if (commandType.Equals("Update"))
            {
                if (pk != null)
                {
                    string pmType;
                    if (DataTypes.ContainsValue(pk.DataType.Name))
                    {
                        pmType = DataTypes.FirstOrDefault(x => x.Value == pk.DataType.Name).Key;
                    }
                    else
                    {
                        pmType = "Unknown";
                    }
                    pmCode += tableName + commandType + ".Parameters.Add(\"@" + pk.ColumnName + "\",OleDbType." + pmType + ");\r\n";

                    pmValueCode += tableName + commandType + ".Parameters[\"@" + pk.ColumnName + "\"].Value=" + GetParseCode(pk) + ";\r\n";
                }


            }
            // The declaration, the Add lines and the value lines are joined in that order.
            return code + pmCode + pmValueCode;

        }
        string GetParseCode(System.Data.OleDb.OleDbParameter pm)
        {
            string pvalue = pm.ParameterName.Substring(1);
            pvalue = "txt" + pvalue.Substring(0, 1).ToUpper() + pvalue.Substring(1) + ".Text";

            if (pm.OleDbType.ToString().IndexOf("Char") == -1)
            {
                if (DataTypes.ContainsKey(pm.OleDbType.ToString()))
                {
                    pvalue = DataTypes[pm.OleDbType.ToString()] + ".Parse(" + pvalue + ")";
                }
            }
            return pvalue;
        }
        /// <summary>
        /// Makes the text box expression for a column, capitalising its first letter. A column
        /// "price" of type Decimal gives "Decimal.Parse(txtPrice.Text)", and String columns are
        /// left as text.
        /// </summary>
        string GetParseCode(DataColumn dc)
        {
            string pvalue = dc.ColumnName;
            pvalue = "txt" + pvalue.Substring(0, 1).ToUpper() + pvalue.Substring(1) + ".Text";
            if (!dc.DataType.Name.Equals("String"))
            {
                pvalue = dc.DataType.Name + ".Parse(" + pvalue + ")";
            }
            return pvalue;
        }
        /// <summary>
        /// Dictionary.Add throws on a repeated key, so this fill works only once per form instance.
        /// </summary>
        private void OleDbDB_Load(object sender, EventArgs e)
        {
            DataTypes.Add("BigInt", "Int64");
            DataTypes.Add("VarBinary", "Byte[]");
            DataTypes.Add("Boolean", "Boolean");
            DataTypes.Add("Char", "String");
            DataTypes.Add("Date", "DateTime");
            DataTypes.Add("DateTime", "DateTime");
            DataTypes.Add("DateTime2", "DateTime");
            DataTypes.Add("DateTimeOffset", "DateTimeOffset");
            DataTypes.Add("Decimal", "Decimal");
            DataTypes.Add("Double", "Double");
            DataTypes.Add("Binary", "Byte[]");
            DataTypes.Add("Integer", "Int32");
            DataTypes.Add("Money", "Decimal");
            DataTypes.Add("NChar", "String");
            DataTypes.Add("NText", "String");
            DataTypes.Add("NVarChar", "String");
            DataTypes.Add("Single", "Single");
            DataTypes.Add("Timestamp", "Byte[]");
            DataTypes.Add("SmallInt", "Int16");
            DataTypes.Add("SmallMoney", "Decimal");
            DataTypes.Add("Text", "String");
            DataTypes.Add("DBTime", "TimeSpan");
            DataTypes.Add("TinyInt", "Byte");
        }

        private void OleDbDB_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (con != null)
                con.Close();
        }

        /// <summary>
        /// The previous connection is closed before a new one is built from the text box. Any
        /// failure in opening or listing shows the full exception text, and the grid keeps its old
        /// rows.
        /// </summary>
        private void cmdConnect_Click(object sender, EventArgs e)
        {
            if (con != null)
                con.Close();
            con = new System.Data.OleDb.OleDbConnection(txtCOnnectionString.Text);
            try
            {
                con.Open();
                da = new System.Data.OleDb.OleDbDataAdapter();
                ShowTables(ref con);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.ToString(), "", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
        }

        void ShowTables(ref System.Data.OleDb.OleDbConnection con)
        {
            // One row per table-like object the provider reports. Every row is labelled "Table",
            // so clicks on it take the Select/Insert/Update path.
            DataTable dt = con.GetSchema("Tables");
            int r;
            dg.Rows.Clear();
            foreach (DataRow dr in dt.Rows)
            {
                r = dg.Rows.Add();
                dg.Rows[r].Cells["ColGenCode"].Value = "Gen Code";
                dg.Rows[r].Cells["ColObjectName"].Value = dr["TABLE_NAME"];
                dg.Rows[r].Cells["ColObjectType"].Value = "Table";

            }

        }

        private void dg_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only the button column acts. A RowIndex of -1 is the header row.
            if (e.ColumnIndex == ColGenCode.Index && e.RowIndex >= 0)
            {

                string code = null;

                int rn = e.RowIndex;
                // The cells are looked up by column Name, so these strings must match the Names
                // set in InitializeComponent.
                string tableName = dg.Rows[rn].Cells["ColObjectName"].Value.ToString();
                string tableType = dg.Rows[rn].Cells["ColObjectType"].Value.ToString();

                if (tableType.Equals("Table"))
                {
                    code = PrepareCommandCode(tableName, "Select");

                    code += "\r\n" + PrepareCommandCode(tableName, "Insert");

                    // Each section is generated separately, and the sections are joined by line
                    // breaks.
                    code += "\r\n" + PrepareCommandCode(tableName, "Update");
                }
                else
                {
                    code = PrepareCommandCode(tableName, "Proc");

                }

                t.Text = code;
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides layout, this wires the Load, FormClosing, CellClick and Connect handlers. The
        /// column Name values set here are the keys used by ShowTables and dg_CellClick.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle genCodeStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.ColObjectName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColGenCode = new System.Windows.Forms.DataGridViewButtonColumn();
            this.dg = new System.Windows.Forms.DataGridView();
            this.ColObjectType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cmdConnect = new System.Windows.Forms.Button();
            this.txtCOnnectionString = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.t = new System.Windows.Forms.TextBox();
            this.L1 = new System.Windows.Forms.ListBox();
            ((System.ComponentModel.ISupportInitialize)(this.dg)).BeginInit();
            this.SuspendLayout();
            // 
            // ColObjectName
            // 
            this.ColObjectName.HeaderText = "Object Name";
            this.ColObjectName.Name = "ColObjectName";
            // 
            // ColGenCode
            // 
            genCodeStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            genCodeStyle.BackColor = System.Drawing.Color.FromArgb(255, 128, 128);
            this.ColGenCode.DefaultCellStyle = genCodeStyle;
            this.ColGenCode.HeaderText = "Action";
            this.ColGenCode.Name = "ColGenCode";
            // 
            // dg
            // 
            this.dg.AllowUserToAddRows = false;
            this.dg.AllowUserToDeleteRows = false;
            this.dg.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dg.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColGenCode,
            this.ColObjectName,
            this.ColObjectType});
            this.dg.Location = new System.Drawing.Point(8, 25);
            this.dg.Name = "dg";
            this.dg.Size = new System.Drawing.Size(370, 215);
            this.dg.TabIndex = 25;
            this.dg.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dg_CellClick);
            // 
            // ColObjectType
            // 
            this.ColObjectType.HeaderText = "Object Type";
            this.ColObjectType.Name = "ColObjectType";
            // 
            // cmdConnect
            // 
            this.cmdConnect.Location = new System.Drawing.Point(778, 4);
            this.cmdConnect.Name = "cmdConnect";
            this.cmdConnect.Size = new System.Drawing.Size(75, 23);
            this.cmdConnect.TabIndex = 24;
            this.cmdConnect.Text = "Connect";
            this.cmdConnect.UseVisualStyleBackColor = true;
            this.cmdConnect.Click += new System.EventHandler(this.cmdConnect_Click);
            // 
            // txtCOnnectionString
            // 
            this.txtCOnnectionString.Location = new System.Drawing.Point(98, 6);
            this.txtCOnnectionString.Name = "txtCOnnectionString";
            this.txtCOnnectionString.Size = new System.Drawing.Size(674, 20);
            this.txtCOnnectionString.TabIndex = 23;
            this.txtCOnnectionString.Text = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=E:\\Temp\\Ms\\Demo.MDB";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(91, 13);
            this.label1.TabIndex = 22;
            this.label1.Text = "Connection String";
            // 
            // t
            // 
            this.t.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.t.Location = new System.Drawing.Point(8, 263);
            this.t.Multiline = true;
            this.t.Name = "t";
            this.t.Size = new System.Drawing.Size(863, 327);
            this.t.TabIndex = 21;
            // 
            // L1
            // 
            this.L1.FormattingEnabled = true;
            this.L1.Location = new System.Drawing.Point(404, 44);
            this.L1.Name = "L1";
            this.L1.Size = new System.Drawing.Size(417, 173);
            this.L1.TabIndex = 26;
            // 
            // OledbDB
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(888, 602);
            this.Controls.Add(this.L1);
            this.Controls.Add(this.dg);
            this.Controls.Add(this.cmdConnect);
            this.Controls.Add(this.txtCOnnectionString);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.t);
            this.Name = "OledbDB";
            this.Text = "OledbDB";
            this.Load += new System.EventHandler(this.OleDbDB_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OleDbDB_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.dg)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
