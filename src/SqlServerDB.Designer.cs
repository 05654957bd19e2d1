namespace TableStructurePrint
{
    partial class SqlServerDB
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle genCodeStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.t = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtCOnnectionString = new System.Windows.Forms.TextBox();
            this.cmdConnect = new System.Windows.Forms.Button();
            this.dg = new System.Windows.Forms.DataGridView();
            this.ColGenCode = new System.Windows.Forms.DataGridViewButtonColumn();
            this.ColObjectName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColObjectType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dg)).BeginInit();
            this.SuspendLayout();
            // 
            // t
            // 
            this.t.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.t.Location = new System.Drawing.Point(15, 263);
            this.t.Multiline = true;
            this.t.Name = "t";
            this.t.Size = new System.Drawing.Size(863, 241);
            this.t.TabIndex = 13;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(91, 13);
            this.label1.TabIndex = 15;
            this.label1.Text = "Connection String";
            // 
            // txtCOnnectionString
            // 
            this.txtCOnnectionString.Location = new System.Drawing.Point(105, 6);
            this.txtCOnnectionString.Name = "txtCOnnectionString";
            this.txtCOnnectionString.Size = new System.Drawing.Size(674, 20);
            this.txtCOnnectionString.TabIndex = 16;
            this.txtCOnnectionString.Text = "Data Source=TELRALIX\\SQLEXPRESS;Database=Student;Integrated Security=True";
            // 
            // cmdConnect
            // 
            this.cmdConnect.Location = new System.Drawing.Point(785, 4);
            this.cmdConnect.Name = "cmdConnect";
            this.cmdConnect.Size = new System.Drawing.Size(75, 23);
            this.cmdConnect.TabIndex = 17;
            this.cmdConnect.Text = "Connect";
            this.cmdConnect.UseVisualStyleBackColor = true;
            this.cmdConnect.Click += new System.EventHandler(this.cmdConnect_Click);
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
            this.dg.Location = new System.Drawing.Point(15, 25);
            this.dg.Name = "dg";
            this.dg.Size = new System.Drawing.Size(370, 215);
            this.dg.TabIndex = 20;
            this.dg.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dg_CellClick);
            this.dg.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dg_EditingControlShowing);
            // 
            // ColGenCode
            // 
            genCodeStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            genCodeStyle.BackColor = System.Drawing.Color.FromArgb(255, 128, 128);
            this.ColGenCode.DefaultCellStyle = genCodeStyle;
            this.ColGenCode.HeaderText = "Action";
            this.ColGenCode.Name = "ColGenCode";
            // 
            // ColObjectName
            // 
            this.ColObjectName.HeaderText = "Object Name";
            this.ColObjectName.Name = "ColObjectName";
            // 
            // ColObjectType
            // 
            this.ColObjectType.HeaderText = "Object Type";
            this.ColObjectType.Name = "ColObjectType";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(923, 516);
            this.Controls.Add(this.dg);
            this.Controls.Add(this.cmdConnect);
            this.Controls.Add(this.txtCOnnectionString);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.t);
            this.Name = "Form1";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.dg)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.TextBox t;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtCOnnectionString;
        private System.Windows.Forms.Button cmdConnect;
        private System.Windows.Forms.DataGridView dg;
        private System.Windows.Forms.DataGridViewButtonColumn ColGenCode;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColObjectName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColObjectType;
        private System.Data.SqlClient.SqlConnection con;
        private System.Data.SqlClient.SqlDataAdapter da;
        private System.Data.SqlClient.SqlCommand cmd;
    }
}
