// Stand-in for SQL Server: speaks TDS to System.Data.SqlClient on 127.0.0.1 and runs the SQL on PostgreSQL.
// Usage: SqlServer [port] [PostgreSQL connection string], or SQLSERVER_PORT and PG_CONNECTION.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

// Each accepted connection is served in its own task, with a PostgreSQL connection of its own
// opened at login, so clients share no state. Unlike SQL Server, it listens on the loopback
// address only and hands statements to PostgreSQL after rewriting just a few T-SQL forms.
int port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "1433");
string pg = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("PG_CONNECTION") ?? "Host=/var/run/postgresql;Username=postgres;Database=backend";
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Session(client, pg).Run());
}

/// <summary>
/// One client connection: reads TDS messages and answers each with a token stream.
/// </summary>
class Session
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly TcpClient client;
    readonly NetworkStream net;
    readonly string pgConnection;
    readonly MemoryStream output = new MemoryStream();
    readonly BinaryWriter w;
    NpgsqlConnection db;

    public Session(TcpClient client, string pgConnection)
    {
        this.client = client;
        this.pgConnection = pgConnection;
        net = client.GetStream();
        w = new BinaryWriter(output);
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                byte[] message = ReadMessage(out byte type);
                try
                {
                    if (type == 0x12) PreLogin();
                    else if (type == 0x10) Login();
                    else if (type == 0x01) Batch(message);
                    else if (type == 0x03) Rpc(message);
                    else if (type == 0x06) Done(0xFD, 0x20, 0, 0);
                }
                catch (Exception e) when (e is NpgsqlException || e is NotSupportedException)
                {
                    Error(e is PostgresException pe ? pe.MessageText : e.Message);
                    Done(type == 0x03 ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
                }
                Send();
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    byte[] ReadMessage(out byte type)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        do
        {
            net.ReadExactly(header);
            type = header[0];
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            net.ReadExactly(body);
            message.Write(body);
        }
        while ((header[1] & 0x01) == 0);
        return message.ToArray();
    }

    /// <summary>
    /// Sends what was written as packets of the 4096 bytes agreed at login.
    /// </summary>
    void Send()
    {
        byte[] data = output.ToArray();
        output.SetLength(0);
        byte id = 1;
        for (int at = 0; ; at += 4088)
        {
            int length = Math.Min(4088, data.Length - at);
            bool last = at + length == data.Length;
            net.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id++, 0 });
            net.Write(data, at, length);
            if (last) break;
        }
    }

    void PreLogin()
    {
        // VERSION, ENCRYPTION (not supported, so the login travels in plain TDS), INSTOPT, MARS.
        byte[] options = { 0, 6, 1, 1, 2, 1, 4, 1 };
        int offset = options.Length / 2 * 5 + 1;
        for (int i = 0; i < options.Length; i += 2)
        {
            w.Write(new byte[] { options[i], (byte)(offset >> 8), (byte)offset, 0, options[i + 1] });
            offset += options[i + 1];
        }
        w.Write((byte)0xFF);
        w.Write(new byte[] { 16, 0, 0, 0, 0, 0, 2, 0, 0 });
    }

    void Login()
    {
        // Any login is accepted; the work runs on the PostgreSQL database of the setting.
        db = new NpgsqlConnection(pgConnection);
        db.Open();
        Sized(0xE3, () => { w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0); });
        Sized(0xE3, () => { w.Write((byte)4); BVarChar("4096"); BVarChar("4096"); });
        Sized(0xAD, () => { w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar("SQL Server stand-in"); w.Write(new byte[] { 16, 0, 0, 0 }); });
        Done(0xFD, 0, 0, 0);
    }

    void Batch(byte[] message)
    {
        int headers = BitConverter.ToInt32(message, 0);
        foreach (string statement in Translate(Encoding.Unicode.GetString(message, headers, message.Length - headers)))
            Execute(new NpgsqlCommand(statement, db), 0xFD);
        Done(0xFD, 0, 0, 0);
    }

    void Rpc(byte[] message)
    {
        int p = BitConverter.ToInt32(message, 0);
        int nameLength = BitConverter.ToUInt16(message, p);
        string name;
        // Any procedure number other than 10 leaves the name empty, so the call below ends in a
        // PostgreSQL syntax error, whereas SQL Server runs the system procedure of that number.
        if (nameLength == 0xFFFF)
        {
            // A procedure given by number; 10 is sp_executesql.
            name = BitConverter.ToUInt16(message, p + 2) == 10 ? "sp_executesql" : "";
            p += 4;
        }
        else
        {
            name = Encoding.Unicode.GetString(message, p + 2, nameLength * 2);
            p += 2 + nameLength * 2;
        }
        p += 2;
        var parameters = new List<(string Name, bool Output, object Value)>();
        while (p < message.Length)
        {
            string parameterName = Encoding.Unicode.GetString(message, p + 1, message[p] * 2);
            p += 1 + message[p] * 2;
            bool isOutput = (message[p++] & 0x01) != 0;
            parameters.Add((parameterName, isOutput, ReadValue(message, ref p)));
        }

        if (name == "sp_executesql")
        {
            foreach (string statement in Translate((string)parameters[0].Value))
            {
                var command = new NpgsqlCommand(statement, db);
                foreach (var parameter in parameters.Skip(2))
                    command.Parameters.AddWithValue(parameter.Name.TrimStart('@'), parameter.Value ?? DBNull.Value);
                Execute(command, 0xFF);
            }
            w.Write((byte)0x79);
            w.Write(0);
            Done(0xFE, 0, 0, 0);
            return;
        }

        // A named procedure: the PostgreSQL procedure or function of that name, with the
        // parameters passed by name. Its refcursor columns are its result sets; its other columns
        // are the values of the output parameters.
        using var transaction = db.BeginTransaction();
        var kind = new NpgsqlCommand("select prokind::text from pg_proc where proname = lower(@name) limit 1", db, transaction);
        kind.Parameters.AddWithValue("name", name.Substring(name.LastIndexOf('.') + 1));
        var call = new NpgsqlCommand((kind.ExecuteScalar() as string == "p" ? "call " : "select * from ") + name + "("
            + string.Join(", ", parameters.Select((q, i) => q.Name.TrimStart('@') + " => @p" + i)) + ")", db, transaction);
        for (int i = 0; i < parameters.Count; i++)
            call.Parameters.AddWithValue("p" + i, parameters[i].Value ?? DBNull.Value);
        var cursors = new List<string>();
        var values = new Dictionary<string, (Type Type, object Value)>(StringComparer.OrdinalIgnoreCase);
        using (var reader = call.ExecuteReader())
        {
            bool hasCursors = Enumerable.Range(0, reader.FieldCount).Any(i => reader.GetDataTypeName(i) == "refcursor");
            if (!hasCursors && !parameters.Any(q => q.Output))
                Write(reader, 0xFF);
            else if (reader.Read())
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    if (reader.GetDataTypeName(i) == "refcursor")
                        cursors.Add(reader.GetString(i));
                    else
                        values[reader.GetName(i)] = (reader.GetFieldType(i), reader.GetValue(i));
                }
        }
        foreach (string cursor in cursors)
            Execute(new NpgsqlCommand("fetch all from \"" + cursor.Replace("\"", "\"\"") + "\"", db, transaction), 0xFF);
        transaction.Commit();
        // The return status is always 0, whereas SQL Server sends the value the procedure returns.
        w.Write((byte)0x79);
        w.Write(0);
        for (int i = 0; i < parameters.Count; i++)
        {
            // An output parameter with no column of its name in the first row gets no return
            // value, whereas SQL Server sends one for every output parameter.
            if (!parameters[i].Output || !values.TryGetValue(parameters[i].Name.TrimStart('@'), out var value))
                continue;
            w.Write((byte)0xAC);
            w.Write((ushort)i);
            BVarChar(parameters[i].Name);
            w.Write((byte)0x01);
            w.Write(0);
            w.Write((ushort)0x0001);
            TypeInfo(value.Type);
            Value(value.Type, value.Value);
        }
        Done(0xFE, 0, 0, 0);
    }

    /// <summary>
    /// Runs one statement and sends its result set, or its row count, closed by a DONE token of
    /// the given kind that says more follows.
    /// </summary>
    void Execute(NpgsqlCommand command, byte done)
    {
        using var reader = command.ExecuteReader();
        Write(reader, done);
    }

    void Write(NpgsqlDataReader reader, byte done)
    {
        if (reader.FieldCount == 0)
        {
            reader.Close();
            Done(done, (ushort)(reader.RecordsAffected < 0 ? 0x01 : 0x11), 0, Math.Max(0, reader.RecordsAffected));
            return;
        }
        var types = new Type[reader.FieldCount];
        for (int i = 0; i < types.Length; i++)
            types[i] = reader.GetFieldType(i);
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[types.Length];
            reader.GetValues(row);
            rows.Add(row);
        }
        w.Write((byte)0x81);
        w.Write((ushort)types.Length);
        for (int i = 0; i < types.Length; i++)
        {
            w.Write(0);
            w.Write((ushort)0x0001);
            TypeInfo(types[i]);
            BVarChar(reader.GetName(i));
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < types.Length; i++)
                Value(types[i], row[i]);
        }
        Done(done, 0x11, 0xC1, rows.Count);
    }

    /// <summary>
    /// Integers go as INTN, timestamps as DATETIMN, everything else as NVARCHAR(MAX) text.
    /// </summary>
    void TypeInfo(Type type)
    {
        // Booleans, decimals and floating-point columns therefore reach the client as strings,
        // whereas SQL Server describes each column by its own type.
        if (type == typeof(short) || type == typeof(int) || type == typeof(long))
            w.Write(new byte[] { 0x26, (byte)(type == typeof(long) ? 8 : 4) });
        else if (type == typeof(DateTime))
            w.Write(new byte[] { 0x6F, 8 });
        else
        {
            w.Write(new byte[] { 0xE7, 0xFF, 0xFF });
            w.Write(Collation);
        }
    }

    void Value(Type type, object value)
    {
        bool isNull = value == null || value is DBNull;
        if (type == typeof(short) || type == typeof(int) || type == typeof(long))
        {
            w.Write((byte)(isNull ? 0 : type == typeof(long) ? 8 : 4));
            if (isNull) return;
            if (type == typeof(long)) w.Write((long)value); else w.Write(Convert.ToInt32(value));
        }
        else if (type == typeof(DateTime))
        {
            w.Write((byte)(isNull ? 0 : 8));
            if (isNull) return;
            var time = (DateTime)value;
            w.Write((time.Date - new DateTime(1900, 1, 1)).Days);
            w.Write((uint)(time.TimeOfDay.Ticks * 3 / 100000));
        }
        else if (isNull)
            w.Write(ulong.MaxValue);
        else
        {
            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            w.Write((ulong)text.Length);
            if (text.Length > 0)
            {
                w.Write(text.Length);
                w.Write(text);
            }
            w.Write(0);
        }
    }

    /// <summary>
    /// Reads a parameter's TYPE_INFO and value, for the types that SqlClient sends for strings,
    /// integers, booleans, floating-point numbers and DateTime.
    /// </summary>
    static object ReadValue(byte[] m, ref int p)
    {
        byte type = m[p++];
        if (type == 0xE7 || type == 0xEF || type == 0xA7 || type == 0xAF)
        {
            bool max = BitConverter.ToUInt16(m, p) == 0xFFFF;
            p += 7;
            var data = new MemoryStream();
            if (!max)
            {
                int length = BitConverter.ToUInt16(m, p);
                p += 2;
                if (length == 0xFFFF) return null;
                data.Write(m, p, length);
                p += length;
            }
            else
            {
                if (BitConverter.ToUInt64(m, p) == ulong.MaxValue) { p += 8; return null; }
                for (p += 8; ;)
                {
                    int chunk = BitConverter.ToInt32(m, p);
                    p += 4;
                    if (chunk == 0) break;
                    data.Write(m, p, chunk);
                    p += chunk;
                }
            }
            return type >= 0xE7 ? Encoding.Unicode.GetString(data.ToArray()) : Encoding.Latin1.GetString(data.ToArray());
        }
        // Other parameter types, such as decimal or uniqueidentifier, are refused and reported as
        // an error, whereas SQL Server accepts them.
        if (type != 0x26 && type != 0x68 && type != 0x6D && type != 0x6F)
            throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported by the SQL Server stand-in.");
        int size = m[p + 1];
        p += 2 + size;
        int at = p - size;
        if (size == 0) return null;
        if (type == 0x68) return m[at] != 0;
        if (type == 0x6D) return size == 4 ? BitConverter.ToSingle(m, at) : BitConverter.ToDouble(m, at);
        if (type == 0x6F)
            return size == 4
                ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(m, at)).AddMinutes(BitConverter.ToUInt16(m, at + 2))
                : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, at)).AddTicks(BitConverter.ToUInt32(m, at + 4) * 100000L / 3);
        return size == 1 ? m[at] : size == 2 ? BitConverter.ToInt16(m, at) : size == 4 ? BitConverter.ToInt32(m, at) : (object)BitConverter.ToInt64(m, at);
    }

    /// <summary>
    /// Splits a T-SQL batch into statements and turns the T-SQL forms that PostgreSQL lacks into
    /// its own: [name], SELECT TOP n, isnull() and Year(). Quoted text is left alone.
    /// </summary>
    static List<string> Translate(string sql)
    {
        var statements = new List<string>();
        var statement = new StringBuilder();
        foreach (Match part in Regex.Matches(sql + ";", @"'(?:[^']|'')*'|""[^""]*""|\$\$.*?\$\$|;|[^'""$;]+|\$", RegexOptions.Singleline))
        {
            string text = part.Value;
            if (text == ";")
            {
                string s = statement.ToString();
                Match top = Regex.Match(s, @"^\s*select\s+top\s+(\d+)\s", RegexOptions.IgnoreCase);
                if (top.Success)
                    s = "select " + s.Substring(top.Length) + " limit " + top.Groups[1].Value;
                if (s.Trim().Length > 0)
                    statements.Add(s);
                statement.Clear();
                continue;
            }
            if (text[0] != '\'' && text[0] != '"' && text[0] != '$')
            {
                text = Regex.Replace(text, @"\[(\w+)\]", "$1");
                text = Regex.Replace(text, @"\bisnull\s*\(", "coalesce(", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, @"\byear\s*\(", "date_part('year', ", RegexOptions.IgnoreCase);
            }
            statement.Append(text);
        }
        return statements;
    }

    void Sized(byte token, Action body)
    {
        w.Write(token);
        long at = output.Position;
        w.Write((ushort)0);
        body();
        long end = output.Position;
        output.Position = at;
        w.Write((ushort)(end - at - 2));
        output.Position = end;
    }

    void BVarChar(string text)
    {
        w.Write((byte)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
    }

    void Error(string message)
    {
        Sized(0xAA, () =>
        {
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            BVarChar("");
            BVarChar("");
            w.Write(1);
        });
    }

    void Done(byte token, ushort status, ushort command, long rows)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(rows);
    }
}
