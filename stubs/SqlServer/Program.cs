// Stand-in for Microsoft SQL Server, which can't be had here, for the SQL Server form. It speaks
// TDS 7.4 (the SQL Server protocol) on the loopback address and hands the work on to MariaDB
// through MySqlConnector. It answers what the program's jobs send and no more: a login with SQL
// authentication, GetSchema("Tables") and GetSchema("Procedures"), the schema-only
// "Select Top 1 * from [Table]" of FillSchema and SqlCommandBuilder, and the
// sp_procedure_params_100_managed call of DeriveParameters. Anything else gets an error.
// Start: dotnet run --project stubs/SqlServer [-- --port 1433 --mariadb localhost:3306]
// (the MARIADB environment variable sets the MariaDB address too).
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

int port = 1433;
string mariadb = Environment.GetEnvironmentVariable("MARIADB") ?? "localhost:3306";
for (int i = 0; i < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--mariadb") mariadb = args[i + 1];
    else throw new ArgumentException("unknown option " + args[i]);
}
TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port + ", MariaDB at " + mariadb);
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Session(client, mariadb).Run());
}

sealed class Session
{
    // SQL_Latin1_General_CP1_CI_AS
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    const RegexOptions Ignore = RegexOptions.IgnoreCase | RegexOptions.Singleline;

    // SQL Server's INFORMATION_SCHEMA views, as MariaDB's for the login's database alone.
    static readonly Dictionary<string, string> Views = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
        { "TABLES", "(select TABLE_SCHEMA as TABLE_CATALOG, 'dbo' as TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE"
            + " from information_schema.TABLES where TABLE_SCHEMA = database()) as TABLES" },
        { "ROUTINES", "(select ROUTINE_SCHEMA as SPECIFIC_CATALOG, 'dbo' as SPECIFIC_SCHEMA, SPECIFIC_NAME,"
            + " ROUTINE_SCHEMA as ROUTINE_CATALOG, 'dbo' as ROUTINE_SCHEMA, ROUTINE_NAME, ROUTINE_TYPE, CREATED, LAST_ALTERED"
            + " from information_schema.ROUTINES where ROUTINE_SCHEMA = database()) as ROUTINES" } };

    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly string mariadb;
    MySqlConnection db;
    byte packetId;

    public Session(TcpClient client, string mariadb)
    {
        this.client = client;
        stream = client.GetStream();
        this.mariadb = mariadb;
    }

    public void Run()
    {
        try
        {
            byte type;
            byte[] data;
            while ((data = Receive(out type)) != null)
            {
                MemoryStream reply = new MemoryStream();
                BinaryWriter w = new BinaryWriter(reply);
                bool open = true;
                try
                {
                    // An attention message (type 6), which a client sends to cancel a running
                    // request, falls to NotSupported and gets an error here, whereas SQL Server
                    // acknowledges it with a DONE token that has its attention bit set.
                    if (type == 18) PreLogin(w);
                    else if (type == 16) open = Login(w, data);
                    else if (type == 1) Batch(w, Encoding.Unicode.GetString(data, BitConverter.ToInt32(data, 0), data.Length - BitConverter.ToInt32(data, 0)));
                    else if (type == 3) Rpc(w, data);
                    else NotSupported(w, "message type " + type);
                }
                catch (Exception e) when (e is MySqlException || e is NotSupportedException)
                {
                    reply.SetLength(0);
                    // A MariaDB failure or an unsupported request is reported as error 50000 at
                    // severity 16 with its own message, not with the number SQL Server would give
                    // the same failure.
                    Error(w, 50000, 16, e.Message);
                }
                Send(reply.ToArray());
                if (!open) return;
            }
        }
        catch (IOException) { }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    // A message is one or more packets of an 8-byte header and data; the last has status bit 1.
    byte[] Receive(out byte type)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        do
        {
            if (stream.ReadAtLeast(header, 8, false) < 8) return null;
            type = header[0];
            byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            message.Write(body);
        } while ((header[1] & 1) == 0);
        return message.ToArray();
    }

    void Send(byte[] message)
    {
        for (int at = 0; at < message.Length; at += 4088)
        {
            int length = Math.Min(4088, message.Length - at);
            // Bytes 4 and 5 of the header, the session ID, are always 0 here, where SQL Server
            // puts the session's ID.
            stream.Write(new byte[] { 4, (byte)(at + length == message.Length ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, ++packetId, 0 });
            stream.Write(message, at, length);
        }
    }

    // The client's Encrypt is off, and the answer is that the server does not support it.
    static void PreLogin(BinaryWriter w)
    {
        // Options VERSION, ENCRYPTION (2: not supported), INSTOPT and MARS, each by offset and length.
        w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
            11, 0, 0, 0, 0, 0, 2, 0, 0 });
    }

    bool Login(BinaryWriter w, byte[] data)
    {
        string Text(int at) => Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, at), BitConverter.ToUInt16(data, at + 2) * 2);
        // The password's bytes have their nibbles swapped and are XORed with 0xA5.
        byte[] password = data.AsSpan(BitConverter.ToUInt16(data, 44), BitConverter.ToUInt16(data, 46) * 2).ToArray();
        for (int i = 0; i < password.Length; i++)
        {
            int b = password[i] ^ 0xA5;
            password[i] = (byte)(b << 4 | b >> 4);
        }
        string user = Text(40), database = Text(68);
        string[] server = mariadb.Split(':');
        db = new MySqlConnection(new MySqlConnectionStringBuilder {
            Server = server[0], Port = uint.Parse(server[1]), UserID = user, Password = Encoding.Unicode.GetString(password), Database = database }.ConnectionString);
        try
        {
            db.Open();
        }
        catch (MySqlException)
        {
            Error(w, 18456, 14, "Login failed for user '" + user + "'.");
            return false;
        }
        // The login reply holds only the database and collation changes and the acknowledgement,
        // whereas SQL Server also sends language and packet-size changes and informational
        // messages.
        Token(w, 0xE3, b => { b.Write((byte)1); BVarChar(b, database); BVarChar(b, "master"); });
        Token(w, 0xE3, b => { b.Write((byte)7); b.Write((byte)5); b.Write(Collation); b.Write((byte)0); });
        Token(w, 0xAD, b => { b.Write((byte)1); b.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar(b, "SQL Server stand-in"); b.Write(new byte[] { 11, 0, 0, 0 }); });
        Done(w, 0, 0);
        return true;
    }

    // FillSchema and SqlCommandBuilder send the form's select with SET FMTONLY ON (schema only)
    // and SET NO_BROWSETABLE ON (key information). The database's tables make up the one schema, dbo.
    void Batch(BinaryWriter w, string sql)
    {
        Match select = Regex.Match(Regex.Replace(sql, @"\s*SET (FMTONLY|NO_BROWSETABLE) O(N|FF);\s*", " ", Ignore).Trim(),
            @"^Select Top 1 \* from (?:\[dbo\]\.)?\[((?:[^\]]|\]\])+)\]$", Ignore);
        if (!select.Success || !Regex.IsMatch(sql, @"SET FMTONLY ON;", Ignore) || !Regex.IsMatch(sql, @"SET NO_BROWSETABLE ON;", Ignore))
        {
            NotSupported(w, sql);
            return;
        }
        string table = select.Groups[1].Value.Replace("]]", "]");
        DataTable columns = Query("select COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, DATETIME_PRECISION,"
            + " IS_NULLABLE = 'YES', EXTRA like '%auto_increment%', COLUMN_KEY = 'PRI' from information_schema.COLUMNS"
            + " where TABLE_SCHEMA = database() and TABLE_NAME = @name order by ORDINAL_POSITION", bind => bind.AddWithValue("@name", table));
        if (columns.Rows.Count == 0)
        {
            Error(w, 208, 16, "Invalid object name '" + table + "'.");
            return;
        }
        w.Write((byte)0x81);
        w.Write((ushort)columns.Rows.Count);
        foreach (DataRow c in columns.Rows)
        {
            byte[] info = Map(c).Info;
            w.Write(0u);
            // Nullable (0x1); an identity (0x10) is read-only, other columns, as from SQL Server,
            // of unknown updatability (0x8).
            w.Write((ushort)((Convert.ToBoolean(c[6]) ? 0x1 : 0) | (Convert.ToBoolean(c[7]) ? 0x10 : 0x8)));
            w.Write(info);
            if (info[0] == 0x23)
            {
                w.Write((byte)1);
                UsVarChar(w, table);
            }
            BVarChar(w, (string)c[0]);
        }
        // Browse-mode key information: the base table (TABNAME) and each column's key flag (COLINFO).
        Token(w, 0xA4, b => { b.Write((byte)1); UsVarChar(b, table); });
        Token(w, 0xA5, b =>
        {
            for (int i = 0; i < columns.Rows.Count; i++)
                b.Write(new byte[] { (byte)(i + 1), 1, (byte)(Convert.ToBoolean(columns.Rows[i][8]) ? 0x8 : 0) });
        });
        Done(w, 0x10, 0);
    }

    void Rpc(BinaryWriter w, byte[] data)
    {
        int at = BitConverter.ToInt32(data, 0);
        int nameLength = BitConverter.ToUInt16(data, at);
        string procedure = nameLength == 0xFFFF ? "#" + BitConverter.ToUInt16(data, at + 2) : Encoding.Unicode.GetString(data, at + 2, nameLength * 2);
        at += (nameLength == 0xFFFF ? 4 : 2 + nameLength * 2) + 2;
        List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
        while (at < data.Length)
        {
            string name = Encoding.Unicode.GetString(data, at + 1, data[at] * 2);
            at += 1 + data[at] * 2 + 1;
            // Only nvarchar parameters are read, and any other type ends the request with an
            // error, whereas SQL Server takes every TDS type. The status byte skipped above is
            // never read, so output parameters get no RETURNVALUE token.
            if (data[at] != 0xE7) throw new NotSupportedException("The SQL Server stand-in does not support parameters of TDS type " + data[at] + ".");
            int maxLength = BitConverter.ToUInt16(data, at + 1);
            at += 8;
            object value = DBNull.Value;
            if (maxLength == 0xFFFF)
            {
                // nvarchar(max) comes in chunks, each with its length, up to one of length 0.
                if (BitConverter.ToUInt64(data, at) != ulong.MaxValue)
                {
                    MemoryStream text = new MemoryStream();
                    for (at += 8; BitConverter.ToInt32(data, at) != 0; at += 4 + BitConverter.ToInt32(data, at))
                        text.Write(data, at + 4, BitConverter.ToInt32(data, at));
                    value = Encoding.Unicode.GetString(text.ToArray());
                }
                at += 4;
            }
            else
            {
                int length = BitConverter.ToUInt16(data, at);
                if (length != 0xFFFF) value = Encoding.Unicode.GetString(data, at + 2, length);
                at += 2 + (length == 0xFFFF ? 0 : length);
            }
            parameters.Add(new KeyValuePair<string, object>(name, value));
        }

        Match view = procedure == "#10" ? Regex.Match((string)parameters[0].Value, @"\bfrom\s+INFORMATION_SCHEMA\.(TABLES|ROUTINES)\b", Ignore) : Match.Empty;
        if (view.Success)
        {
            // sp_executesql: its statement runs on MariaDB against the view, with its parameters.
            Rows(w, Query(((string)parameters[0].Value).Replace(view.Value, "from " + Views[view.Groups[1].Value]),
                bind => { foreach (KeyValuePair<string, object> p in parameters.Skip(2)) bind.AddWithValue(p.Key, p.Value); }));
        }
        else if (Regex.IsMatch(procedure, @"\.\[sys\]\.\[sp_procedure_params_100_managed\]$", Ignore))
            Rows(w, ProcedureParameters((string)parameters.First(p => p.Key == "@procedure_name").Value));
        else
            NotSupported(w, procedure);
    }

    // SQL Server's row for each parameter of a routine: first "@RETURN_VALUE", then the
    // parameters in order; OUT and INOUT are input-output (2), as SQL Server reports OUTPUT ones.
    DataTable ProcedureParameters(string name)
    {
        DataTable result = new DataTable();
        result.Columns.Add("PARAMETER_NAME", typeof(string));
        result.Columns.Add("PARAMETER_TYPE", typeof(short));
        result.Columns.Add("MANAGED_DATA_TYPE", typeof(short));
        result.Columns.Add("CHARACTER_MAXIMUM_LENGTH", typeof(int));
        result.Columns.Add("NUMERIC_PRECISION", typeof(short));
        result.Columns.Add("NUMERIC_SCALE", typeof(short));
        result.Columns.Add("SS_DATETIME_PRECISION", typeof(int));
        DataTable parameters = Query("select r.ROUTINE_TYPE, p.PARAMETER_MODE, p.PARAMETER_NAME, p.DATA_TYPE, p.CHARACTER_MAXIMUM_LENGTH,"
            + " p.NUMERIC_PRECISION, p.NUMERIC_SCALE, p.DATETIME_PRECISION, p.ORDINAL_POSITION from information_schema.ROUTINES r"
            + " left join information_schema.PARAMETERS p on p.SPECIFIC_SCHEMA = r.ROUTINE_SCHEMA and p.SPECIFIC_NAME = r.SPECIFIC_NAME"
            + " where r.ROUTINE_SCHEMA = database() and r.SPECIFIC_NAME = @name order by p.ORDINAL_POSITION", bind => bind.AddWithValue("@name", name));
        if (parameters.Rows.Count > 0 && (string)parameters.Rows[0][0] == "PROCEDURE")
            result.Rows.Add("@RETURN_VALUE", 4, (short)SqlDbType.Int, null, 10, 0, null);
        foreach (DataRow p in parameters.Rows)
        {
            if (p[8] is DBNull) continue;
            result.Rows.Add(p[2] is DBNull ? "@RETURN_VALUE" : "@" + p[2], p[1] is DBNull ? 4 : (string)p[1] == "IN" ? 1 : 2,
                (short)Map(p, 3).Type, p[4] is DBNull ? null : Math.Min(Convert.ToInt64(p[4]), int.MaxValue), p[5], p[6], p[7]);
        }
        return result;
    }

    // SQL Server's type for a MariaDB column or parameter: DATA_TYPE, CHARACTER_MAXIMUM_LENGTH,
    // NUMERIC_PRECISION, NUMERIC_SCALE and DATETIME_PRECISION from the row, starting at column at.
    static (SqlDbType Type, byte[] Info) Map(DataRow row, int at = 1)
    {
        byte Byte(int i) => row[at + i] is DBNull ? (byte)0 : (byte)Convert.ToInt64(row[at + i]);
        byte[] size = BitConverter.GetBytes((ushort)Math.Min(row[at + 1] is DBNull ? 0 : Convert.ToInt64(row[at + 1]), 8000));
        byte precision = Byte(2);
        switch ((string)row[at])
        {
            case "int": case "mediumint": return (SqlDbType.Int, new byte[] { 0x26, 4 });
            case "bigint": return (SqlDbType.BigInt, new byte[] { 0x26, 8 });
            case "smallint": return (SqlDbType.SmallInt, new byte[] { 0x26, 2 });
            case "tinyint": return (SqlDbType.TinyInt, new byte[] { 0x26, 1 });
            case "bit": return (SqlDbType.Bit, new byte[] { 0x68, 1 });
            case "decimal": return (SqlDbType.Decimal, new byte[] { 0x6A, (byte)(precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17), precision, Byte(3) });
            case "float": return (SqlDbType.Real, new byte[] { 0x6D, 4 });
            case "double": return (SqlDbType.Float, new byte[] { 0x6D, 8 });
            case "char": return (SqlDbType.Char, new byte[] { 0xAF, size[0], size[1] }.Concat(Collation).ToArray());
            case "varchar": return (SqlDbType.VarChar, new byte[] { 0xA7, size[0], size[1] }.Concat(Collation).ToArray());
            case "text": case "tinytext": case "mediumtext": case "longtext":
                return (SqlDbType.Text, new byte[] { 0x23, 0xFF, 0xFF, 0xFF, 0x7F }.Concat(Collation).ToArray());
            case "date": return (SqlDbType.Date, new byte[] { 0x28 });
            case "datetime": case "timestamp": return (SqlDbType.DateTime, new byte[] { 0x6F, 8 });
            case "time": return (SqlDbType.Time, new byte[] { 0x29, Byte(4) });
            case "varbinary": return (SqlDbType.VarBinary, new byte[] { 0xA5, size[0], size[1] });
            default: throw new NotSupportedException("The SQL Server stand-in does not support MariaDB's type " + row[at] + ".");
        }
    }

    // Runs sql on MariaDB with the parameters that bind adds.
    DataTable Query(string sql, Action<MySqlParameterCollection> bind)
    {
        using (MySqlCommand command = new MySqlCommand(sql, db))
        {
            bind(command.Parameters);
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                DataTable result = new DataTable();
                result.Load(reader);
                return result;
            }
        }
    }

    // A result set: strings as nvarchar(4000), whole numbers as int of their size, dates as datetime.
    static void Rows(BinaryWriter w, DataTable table)
    {
        w.Write((byte)0x81);
        w.Write((ushort)table.Columns.Count);
        foreach (DataColumn c in table.Columns)
        {
            w.Write(0u);
            w.Write((ushort)1);
            if (c.DataType == typeof(string)) w.Write(new byte[] { 0xE7, 0x40, 0x1F }.Concat(Collation).ToArray());
            else if (c.DataType == typeof(DateTime)) w.Write(new byte[] { 0x6F, 8 });
            else w.Write(new byte[] { 0x26, IntSize(c.DataType) });
            BVarChar(w, c.ColumnName);
        }
        foreach (DataRow row in table.Rows)
        {
            w.Write((byte)0xD1);
            foreach (DataColumn c in table.Columns)
            {
                object value = row[c];
                if (c.DataType == typeof(string))
                {
                    if (value is DBNull) w.Write((ushort)0xFFFF);
                    else UsVarChar(w, (string)value, 2);
                }
                else if (value is DBNull) w.Write((byte)0);
                else if (value is DateTime time)
                {
                    // Days since 1900-01-01, then 1/300 seconds since midnight.
                    w.Write((byte)8);
                    w.Write((time.Date - new DateTime(1900, 1, 1)).Days);
                    w.Write((uint)(time.TimeOfDay.Ticks * 300 / TimeSpan.TicksPerSecond));
                }
                else
                {
                    byte size = IntSize(c.DataType);
                    w.Write(size);
                    w.Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, size);
                }
            }
        }
        // A plain DONE token ends the result of a batch and of an RPC alike, whereas SQL Server
        // ends an RPC's reply with a RETURNSTATUS and a DONEPROC token.
        Done(w, 0x10, table.Rows.Count);
    }

    static byte IntSize(Type type) => (byte)Math.Min(8, System.Runtime.InteropServices.Marshal.SizeOf(type));

    static void NotSupported(BinaryWriter w, string request)
    {
        Console.WriteLine("not supported: " + request);
        Error(w, 50000, 16, "The SQL Server stand-in does not support this request: " + request);
    }

    static void Error(BinaryWriter w, int number, byte severity, string message)
    {
        Token(w, 0xAA, b =>
        {
            b.Write(number);
            b.Write((byte)1);
            b.Write(severity);
            UsVarChar(b, message);
            BVarChar(b, "SQL Server stand-in");
            BVarChar(b, "");
            b.Write(1);
        });
        Done(w, 2, 0);
    }

    static void Done(BinaryWriter w, ushort status, long count)
    {
        w.Write((byte)0xFD);
        w.Write(status);
        w.Write((ushort)0xC1);
        w.Write(count);
    }

    static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
    {
        MemoryStream content = new MemoryStream();
        body(new BinaryWriter(content));
        w.Write(token);
        w.Write((ushort)content.Length);
        w.Write(content.ToArray());
    }

    static void BVarChar(BinaryWriter w, string text)
    {
        w.Write((byte)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
    }

    // Text with its length before it, in characters or (byteFactor 2) in bytes.
    static void UsVarChar(BinaryWriter w, string text, int byteFactor = 1)
    {
        w.Write((ushort)(text.Length * byteFactor));
        w.Write(Encoding.Unicode.GetBytes(text));
    }
}
