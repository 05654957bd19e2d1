// Stand-in for System.Data.OleDb on Mono, which leaves OLE DB unimplemented and has no Jet
// provider. It hands the work on to SQLite through Mono.Data.Sqlite: the connection string's
// "Data Source" is an SQLite file standing in for the .mdb, and "Provider" is left aside.
// Only the members that OledbDB calls, and those that the System.Data.Common bases require.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        BigInt = 20, Binary = 128, Boolean = 11, Date = 7, Decimal = 14, Double = 5, Integer = 3,
        VarBinary = 204, VarWChar = 202, Variant = 12
    }

    public sealed class OleDbConnection : DbConnection
    {
        internal readonly SqliteConnection Sqlite = new SqliteConnection();
        string connectionString;

        public OleDbConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                DbConnectionStringBuilder given = new DbConnectionStringBuilder { ConnectionString = value };
                // Jet reports a missing file as an error; SQLite would make a new empty database.
                Sqlite.ConnectionString = new DbConnectionStringBuilder {
                    { "Data Source", given.ContainsKey("Data Source") ? given["Data Source"] : "" },
                    { "FailIfMissing", true } }.ConnectionString;
            }
        }

        public override string Database { get { return Sqlite.Database; } }
        public override string DataSource { get { return Sqlite.DataSource; } }
        public override string ServerVersion { get { return Sqlite.ServerVersion; } }
        public override ConnectionState State { get { return Sqlite.State; } }
        public override void ChangeDatabase(string databaseName) { Sqlite.ChangeDatabase(databaseName); }
        public override void Open() { Sqlite.Open(); }
        public override void Close() { Sqlite.Close(); }
        public override DataTable GetSchema(string collectionName) { return Sqlite.GetSchema(collectionName); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return Sqlite.BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return new OleDbCommand(null, this); }
    }

    public sealed class OleDbCommand : DbCommand
    {
        OleDbConnection connection;
        readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            this.connection = connection;
        }

        public override string CommandText { get; set; }
        /// <summary>
        /// CommandTimeout starts at 0 here and is never passed to SQLite, unlike OleDbCommand,
        /// whose timeout defaults to 30 seconds.
        /// </summary>
        public override int CommandTimeout { get; set; }
        /// <summary>
        /// CommandType starts at 0, which is not a CommandType member, where OleDbCommand starts at
        /// Text; no value changes how the command runs here.
        /// </summary>
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get { return connection; } set { connection = (OleDbConnection)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameter CreateDbParameter() { return new OleDbParameter(); }
        /// <summary>
        /// Cancel and Prepare do nothing here, whereas OleDbCommand's versions try to stop a
        /// running command or prepare the statement on the provider.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        /// <summary>
        /// Neither Parameters nor Transaction reaches the SqliteCommand, so they take no part in
        /// the statement, unlike OleDbCommand, which sends both with it.
        /// </summary>
        public override int ExecuteNonQuery() { return ToSqlite().ExecuteNonQuery(); }
        public override object ExecuteScalar() { return ToSqlite().ExecuteScalar(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ToSqlite().ExecuteReader(behavior); }

        // Jet's "Select Top N ..." is SQLite's "Select ... LIMIT N".
        SqliteCommand ToSqlite()
        {
            return new SqliteCommand(Regex.Replace(CommandText, @"^\s*select\s+top\s+(\d+)\s+(.*)$", "select $2 LIMIT $1",
                RegexOptions.IgnoreCase | RegexOptions.Singleline), connection.Sqlite);
        }
    }

    public sealed class OleDbParameter : DbParameter
    {
        /// <summary>
        /// OleDbType starts at 0 rather than at VarWChar, as in OleDbParameter. Here it and DbType
        /// are set apart, whereas OleDbParameter changes each one when the other is set.
        /// </summary>
        public OleDbType OleDbType { get; set; }
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.Object; }
    }

    public sealed class OleDbParameterCollection : DbParameterCollection
    {
        readonly List<DbParameter> items = new List<DbParameter>();

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return items; } }
        public override int Add(object value) { items.Add((DbParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) != -1; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName) { return items.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { items.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { items.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = value; }
    }

    public sealed class OleDbDataAdapter : DbDataAdapter
    {
        public OleDbDataAdapter() { }
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }
    }

    public sealed class OleDbCommandBuilder : DbCommandBuilder
    {
        static readonly Dictionary<Type, OleDbType> types = new Dictionary<Type, OleDbType> {
            { typeof(long), OleDbType.BigInt }, { typeof(int), OleDbType.Integer }, { typeof(bool), OleDbType.Boolean },
            { typeof(DateTime), OleDbType.Date }, { typeof(decimal), OleDbType.Decimal }, { typeof(double), OleDbType.Double },
            { typeof(string), OleDbType.VarWChar }, { typeof(byte[]), OleDbType.VarBinary } };

        public new OleDbCommand GetInsertCommand(bool useColumnsForParameterNames) { return (OleDbCommand)base.GetInsertCommand(useColumnsForParameterNames); }
        public new OleDbCommand GetUpdateCommand(bool useColumnsForParameterNames) { return (OleDbCommand)base.GetUpdateCommand(useColumnsForParameterNames); }

        /// <summary>
        /// Always throws here, whereas OleDbCommandBuilder fills the command's Parameters from the
        /// provider's stored-procedure information.
        /// </summary>
        public static void DeriveParameters(OleDbCommand command)
        {
            throw new InvalidOperationException("SQLite has no stored procedures, so " + command.CommandText + " has no parameters to derive.");
        }

        // The parameter's OleDbType follows the type of its column in the key-info schema table.
        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
        {
            OleDbType type;
            ((OleDbParameter)parameter).OleDbType = types.TryGetValue((Type)row[SchemaTableColumn.DataType], out type) ? type : OleDbType.Variant;
        }

        protected override string GetParameterName(int parameterOrdinal) { return "p" + parameterOrdinal; }
        protected override string GetParameterName(string parameterName) { return "@" + parameterName; }
        protected override string GetParameterPlaceholder(int parameterOrdinal) { return "?"; }

        // The program never calls the adapter's Update, so no RowUpdating handler is needed.
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter) { }
    }
}
