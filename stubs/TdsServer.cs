// Stand-in for SQL Server, for the tests and the example: speaks TDS 7.4 to SqlClient on 127.0.0.1:1433 and hands
// every statement, as written, to the PostgreSQL on this machine through Npgsql; PostgreSQL's answers go back as TDS.
// It runs no SQL itself. Only what QuickDB uses: login, SQL batches, RPC (sp_executesql and procedure names run as
// PostgreSQL functions), notices, errors, attention (timeouts) and bulk load. Written from the MS-TDS description.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Stubs;

static class TdsServer
{
    public static async Task Run(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => new TdsSession(client).Serve());
        }
    }
}

/// <summary>A column's TDS type: the type byte, its length, precision and scale; MaxLen 0xFFFF is a PLP (max) type.</summary>
record TypeInfo(byte Type, int MaxLen, byte Precision = 0, byte Scale = 0)
{
    public bool Plp => MaxLen == 0xFFFF && (Type == 0xE7 || Type == 0xA5 || Type == 0xA7);
}

record Column(string Name, TypeInfo Type);

class TdsSession
{
    static readonly Regex BulkPrelude = new(@"^\s*select @@trancount;\s*SET FMTONLY ON select \* from (.+?) SET FMTONLY OFF", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    static readonly Regex InsertBulk = new(@"^\s*insert bulk (\S+)", RegexOptions.IgnoreCase);

    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly BlockingCollection<(byte Type, byte[] Data)> requests = new();
    NpgsqlConnection pg;
    TdsWriter output;
    volatile NpgsqlCommand running;
    volatile bool attention;
    int packetSize = 4096;
    string bulkTable;

    public TdsSession(TcpClient client)
    {
        this.client = client;
        stream = client.GetStream();
    }

    public void Serve()
    {
        new Thread(ReadRequests) { IsBackground = true }.Start();
        try
        {
            foreach (var (type, data) in requests.GetConsumingEnumerable())
                Handle(type, data);
        }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            pg?.Dispose();
            client.Close();
        }
    }

    // Reads whole messages; an ATTENTION cancels the running command at once, and is answered in turn.
    void ReadRequests()
    {
        try
        {
            var header = new byte[8];
            while (true)
            {
                var message = new MemoryStream();
                byte type, status;
                do
                {
                    stream.ReadExactly(header);
                    type = header[0];
                    status = header[1];
                    var body = new byte[(header[2] << 8 | header[3]) - 8];
                    stream.ReadExactly(body);
                    message.Write(body);
                } while ((status & 1) == 0);
                if (type == 6)
                {
                    attention = true;
                    CancelRunning();
                }
                requests.Add((type, message.ToArray()));
            }
        }
        catch (Exception) { }
        CancelRunning();
        requests.CompleteAdding();
    }

    void CancelRunning()
    {
        try { running?.Cancel(); } catch (Exception) { }
    }

    void Handle(byte type, byte[] data)
    {
        output = new TdsWriter();
        switch (type)
        {
            case 0x12: PreLogin(); break;
            case 0x10: Login(data); break;
            case 0x01: Batch(Encoding.Unicode.GetString(data, BitConverter.ToInt32(data, 0), data.Length - BitConverter.ToInt32(data, 0))); break;
            case 0x03: Rpc(new TdsReader(data, BitConverter.ToInt32(data, 0))); break;
            case 0x07: BulkLoad(new TdsReader(data, 0)); break;
            case 0x06:
                attention = false;
                output.Done(0xFD, 0x20, 0, 0);
                break;
        }
        if (attention && type != 6)
            return; // the client has given up on this request: only the attention is answered
        Send(output.ToArray());
    }

    void Send(byte[] data)
    {
        int room = packetSize - 8, id = 1, at = 0;
        do
        {
            int n = Math.Min(room, data.Length - at);
            var packet = new byte[n + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(at + n >= data.Length ? 1 : 0);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[6] = (byte)id++;
            Array.Copy(data, at, packet, 8, n);
            stream.Write(packet);
            at += n;
        } while (at < data.Length);
    }

    void PreLogin()
    {
        // VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS, then the terminator and their data
        byte[] lengths = { 6, 1, 1, 4, 1 };
        int offset = lengths.Length * 5 + 1;
        for (int i = 0; i < lengths.Length; i++)
        {
            output.Bytes((byte)i, (byte)(offset >> 8), (byte)offset, 0, lengths[i]);
            offset += lengths[i];
        }
        output.Bytes(0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02, 0, 0, 0, 0, 0, 0);
    }

    void Login(byte[] d)
    {
        string Field(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
        int requested = BitConverter.ToInt32(d, 8);
        var password = new byte[BitConverter.ToUInt16(d, 46) * 2];
        for (int i = 0; i < password.Length; i++)
        {
            int b = d[BitConverter.ToUInt16(d, 44) + i] ^ 0xA5;
            password[i] = (byte)((b << 4 | b >> 4) & 0xFF);
        }
        string database = Field(68);
        try
        {
            pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
            {
                Host = "127.0.0.1",
                Port = 5432,
                Username = Field(40),
                Password = Encoding.Unicode.GetString(password),
                Database = database,
                Pooling = false
            }.ConnectionString);
            pg.Notice += (_, e) => output.Message(0xAB, e.Notice.MessageText, 10);
            pg.Open();
        }
        catch (Exception e)
        {
            pg = null;
            output.Message(0xAA, Text(e), 14);
            output.Done(0xFD, 0x02, 0, 0);
            return;
        }
        if (requested >= 512 && requested <= 32767)
            packetSize = requested;
        output.EnvChange(1, database, "master");
        output.Bytes(0xE3, 8, 0, 7, 5).Bytes(TdsWriter.Collation).Bytes(0);
        output.EnvChange(4, packetSize.ToString(), "4096");
        var name = Encoding.Unicode.GetBytes("Stubs");
        output.Bytes(0xAD).U16(10 + name.Length).Bytes(1, 0x74, 0, 0, 4).Bytes((byte)(name.Length / 2)).Bytes(name).Bytes(15, 0, 0x07, 0xD0);
        output.Done(0xFD, 0, 0, 0);
    }

    static string Text(Exception e) => e is PostgresException p ? p.MessageText : e.Message;

    void Batch(string sql)
    {
        var prelude = BulkPrelude.Match(sql);
        var insertBulk = InsertBulk.Match(sql);
        if (prelude.Success)
            BulkMetadata(prelude.Groups[1].Value);
        else if (insertBulk.Success)
        {
            bulkTable = insertBulk.Groups[1].Value;
            output.Done(0xFD, 0, 0, 0);
        }
        else
            Execute(sql, new List<NpgsqlParameter>(), 0xFD);
    }

    void Rpc(TdsReader r)
    {
        int nameLength = r.U16();
        string procedure = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "") : r.Unicode(nameLength);
        r.U16();
        var parameters = new List<NpgsqlParameter>();
        while (r.More && r.Peek != 0x80 && r.Peek != 0xFF)
        {
            string name = r.Unicode(r.U8());
            r.U8();
            var type = r.TypeInfo();
            parameters.Add(Parameter(name, r.Value(type), type));
        }
        string sql;
        if (procedure == "sp_executesql")
        {
            sql = (string)parameters[0].Value;
            parameters.RemoveRange(0, Math.Min(2, parameters.Count));
        }
        else
            sql = "select * from " + procedure + "(" + string.Join(", ", parameters.Select(p => "@" + p.ParameterName.TrimStart('@'))) + ")";
        bool failed = Execute(sql, parameters, 0xFF);
        // The RETURNSTATUS token always carries 0, whatever the function returned, and no
        // RETURNVALUE tokens follow. SQL Server, by contrast, sends the procedure's RETURN value
        // and the values of its output parameters.
        output.Bytes(0x79).U32(0);
        output.Done(0xFE, (byte)(failed ? 0x02 : 0), 0, 0);
    }

    static NpgsqlParameter Parameter(string name, object value, TypeInfo type)
    {
        var p = new NpgsqlParameter(name.TrimStart('@'), value);
        if (value == DBNull.Value)
            p.NpgsqlDbType = type.Type switch
            {
                0x26 or 0x38 => type.MaxLen == 8 ? NpgsqlDbType.Bigint : NpgsqlDbType.Integer,
                0x7F => NpgsqlDbType.Bigint,
                0x6D or 0x3E => NpgsqlDbType.Double,
                0x6A or 0x6C => NpgsqlDbType.Numeric,
                0x68 or 0x32 => NpgsqlDbType.Boolean,
                0x6F or 0x3D or 0x2A => NpgsqlDbType.Timestamp,
                0x28 => NpgsqlDbType.Date,
                0xA5 or 0xAD => NpgsqlDbType.Bytea,
                _ => NpgsqlDbType.Text
            };
        return p;
    }

    /// <summary>Runs the SQL on PostgreSQL and writes its result sets, then a done token (doneToken: DONE, or DONEINPROC
    /// inside an RPC) with the rows affected; a failure is written as an ERROR and a done with the error bit. True when it failed.</summary>
    bool Execute(string sql, List<NpgsqlParameter> parameters, byte doneToken)
    {
        byte more = (byte)(doneToken == 0xFF ? 0x01 : 0);
        var command = new NpgsqlCommand(sql, pg);
        command.Parameters.AddRange(parameters.ToArray());
        running = command;
        try
        {
            using var reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0)
                    continue;
                var columns = Columns(reader);
                output.ColMetadata(columns);
                long rows = 0;
                while (reader.Read())
                {
                    output.Bytes(0xD1);
                    for (int i = 0; i < columns.Count; i++)
                        output.Value(columns[i].Type, reader.IsDBNull(i) ? null : reader.GetValue(i));
                    rows++;
                }
                output.Done(doneToken, 0x11, 0xC1, rows);
            } while (reader.NextResult());
            reader.Close();
            int affected = reader.RecordsAffected;
            output.Done(doneToken, (byte)(more | (affected >= 0 ? 0x10 : 0)), 0, Math.Max(affected, 0));
            return false;
        }
        catch (Exception e)
        {
            output.Message(0xAA, Text(e), 16);
            output.Done(doneToken, (byte)(more | 0x02), 0, 0);
            return true;
        }
        finally { running = null; }
    }

    static List<Column> Columns(NpgsqlDataReader reader) => Enumerable.Range(0, reader.FieldCount).Select(i => new Column(reader.GetName(i), OutType(reader.GetFieldType(i)))).ToList();

    static TypeInfo OutType(Type t)
    {
        if (t == typeof(short) || t == typeof(int)) return new TypeInfo(0x26, 4);
        if (t == typeof(long)) return new TypeInfo(0x26, 8);
        // Float, double and decimal columns all go out as an 8-byte FLTN. As a result, SqlClient
        // reads a PostgreSQL numeric as a double and loses any digits past double precision. SQL
        // Server sends a decimal column as DECIMALN, with its precision and scale.
        if (t == typeof(float) || t == typeof(double) || t == typeof(decimal)) return new TypeInfo(0x6D, 8);
        if (t == typeof(bool)) return new TypeInfo(0x68, 1);
        // Every DateTime, dates included, goes out as the 8-byte datetime type. That type counts
        // time of day in 1/300 s, so fractions of a second round to about 3.33 ms. SQL Server
        // sends date and datetime2 columns in their own types and keeps their precision.
        if (t == typeof(DateTime)) return new TypeInfo(0x6F, 8);
        if (t == typeof(byte[])) return new TypeInfo(0xA5, 0xFFFF);
        // Text, and every type not matched above, goes out as nvarchar(max). The column size
        // SqlClient sees is therefore never the declared length that SQL Server would report.
        return new TypeInfo(0xE7, 0xFFFF);
    }

    // SqlBulkCopy's first batch: @@trancount, the table's columns without rows, and a row per column for its collation.
    void BulkMetadata(string table)
    {
        // @@trancount is always answered as 0, even while the client holds an open transaction.
        // SQL Server answers with the real nesting depth.
        output.ColMetadata(new List<Column> { new("", new TypeInfo(0x26, 4)) });
        output.Bytes(0xD1).Value(new TypeInfo(0x26, 4), 0);
        output.Done(0xFD, 0x11, 0xC1, 1);
        var command = new NpgsqlCommand("select * from " + table + " limit 0", pg);
        List<Column> columns;
        try
        {
            using var reader = command.ExecuteReader();
            columns = Columns(reader);
        }
        catch (Exception e)
        {
            output.Message(0xAA, Text(e), 16);
            output.Done(0xFD, 0x02, 0, 0);
            return;
        }
        output.ColMetadata(columns);
        output.Done(0xFD, 0x11, 0xC1, 0);
        var text = new TypeInfo(0xE7, 0xFFFF);
        output.ColMetadata(new List<Column> { new("colid", new TypeInfo(0x26, 4)), new("name", text), new("tds_collation_100", new TypeInfo(0xA5, 0xFFFF)), new("collation_name", text) });
        for (int i = 0; i < columns.Count; i++)
        {
            output.Bytes(0xD1).Value(new TypeInfo(0x26, 4), i + 1);
            // The tds_collation_100 and collation_name values are null for every column. SQL
            // Server gives each character column's actual collation.
            output.Value(text, columns[i].Name).Value(new TypeInfo(0xA5, 0xFFFF), null).Value(text, null);
        }
        output.Done(0xFD, 0x10, 0xC1, columns.Count);
    }

    // The rows of a BULK LOAD message go into the table named by the "insert bulk" before it, identity values as given.
    void BulkLoad(TdsReader r)
    {
        var columns = new List<Column>();
        long rows = 0;
        try
        {
            using var transaction = pg.BeginTransaction();
            NpgsqlCommand insert = null;
            while (r.More)
            {
                byte token = r.U8();
                if (token == 0x81)
                {
                    int count = r.U16();
                    for (int i = 0; i < count; i++)
                    {
                        r.U32();
                        r.U16();
                        var type = r.TypeInfo();
                        columns.Add(new Column(r.Unicode(r.U8()), type));
                    }
                    insert = new NpgsqlCommand("insert into " + bulkTable + " (" + string.Join(", ", columns.Select(c => "\"" + c.Name + "\""))
                        + ") overriding system value values (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")", pg, transaction);
                }
                else if (token == 0xD1)
                {
                    insert.Parameters.Clear();
                    for (int i = 0; i < columns.Count; i++)
                        insert.Parameters.Add(Parameter("p" + i, r.Value(columns[i].Type), columns[i].Type));
                    insert.ExecuteNonQuery();
                    rows++;
                }
                else
                    break;
            }
            transaction.Commit();
            output.Done(0xFD, 0x10, 0, rows);
        }
        catch (Exception e)
        {
            output.Message(0xAA, Text(e), 16);
            output.Done(0xFD, 0x02, 0, 0);
        }
    }
}

/// <summary>Reads TDS values, little-endian, from one message.</summary>
class TdsReader(byte[] data, int position)
{
    int at = position;
    public bool More => at < data.Length;
    public byte Peek => data[at];
    public byte U8() => data[at++];
    public int U16() { at += 2; return BitConverter.ToUInt16(data, at - 2); }
    public uint U32() { at += 4; return BitConverter.ToUInt32(data, at - 4); }
    public ulong U64() { at += 8; return BitConverter.ToUInt64(data, at - 8); }
    public byte[] Take(int n) { at += n; return data[(at - n)..at]; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Take(chars * 2));

    public TypeInfo TypeInfo()
    {
        byte type = U8();
        switch (type)
        {
            case 0x30: case 0x32: return new TypeInfo(type, 1);
            case 0x34: return new TypeInfo(type, 2);
            case 0x38: return new TypeInfo(type, 4);
            case 0x3B: return new TypeInfo(type, 4);
            case 0x3D: case 0x3E: case 0x7F: return new TypeInfo(type, 8);
            case 0x6A: case 0x6C: return new TypeInfo(type, U8(), U8(), U8());
            case 0x2A: return new TypeInfo(type, 0, 0, U8());
            case 0x28: return new TypeInfo(type, 3);
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                var t = new TypeInfo(type, U16());
                Take(5);
                return t;
            case 0xA5: case 0xAD: return new TypeInfo(type, U16());
            default: return new TypeInfo(type, U8());
        }
    }

    public object Value(TypeInfo t)
    {
        byte[] bytes;
        bool fixedLength = t.Type is 0x30 or 0x32 or 0x34 or 0x38 or 0x3B or 0x3D or 0x3E or 0x7F;
        if (t.Plp)
        {
            ulong total = U64();
            if (total == ulong.MaxValue)
                return DBNull.Value;
            var all = new MemoryStream();
            for (uint chunk = U32(); chunk > 0; chunk = U32())
                all.Write(Take((int)chunk));
            bytes = all.ToArray();
        }
        else if (t.Type is 0xE7 or 0xEF or 0xA7 or 0xAF or 0xA5 or 0xAD)
        {
            int n = U16();
            if (n == 0xFFFF)
                return DBNull.Value;
            bytes = Take(n);
        }
        else
        {
            int n = fixedLength ? t.MaxLen : U8();
            if (n == 0)
                return DBNull.Value;
            bytes = Take(n);
        }
        switch (t.Type)
        {
            case 0xE7: case 0xEF: return Encoding.Unicode.GetString(bytes);
            case 0xA7: case 0xAF: return Encoding.Latin1.GetString(bytes);
            case 0xA5: case 0xAD: return bytes;
            case 0x68: case 0x32: return bytes[0] != 0;
            case 0x6D: case 0x3E: case 0x3B: return bytes.Length == 4 ? BitConverter.ToSingle(bytes) : BitConverter.ToDouble(bytes);
            case 0x6F: case 0x3D:
                var epoch = new DateTime(1900, 1, 1);
                return bytes.Length == 4
                    ? epoch.AddDays(BitConverter.ToUInt16(bytes)).AddMinutes(BitConverter.ToUInt16(bytes, 2))
                    : epoch.AddDays(BitConverter.ToInt32(bytes)).AddTicks(BitConverter.ToUInt32(bytes, 4) * TimeSpan.TicksPerSecond / 300);
            case 0x28: return DateTime.MinValue.AddDays(bytes[0] | bytes[1] << 8 | bytes[2] << 16);
            case 0x2A:
                long time = 0;
                for (int i = bytes.Length - 4; i >= 0; i--)
                    time = time << 8 | bytes[i];
                int n = bytes.Length - 3;
                return DateTime.MinValue.AddDays(bytes[n] | bytes[n + 1] << 8 | bytes[n + 2] << 16).AddTicks(time * (long)Math.Pow(10, 7 - t.Scale));
            case 0x6A: case 0x6C:
                var parts = new int[3];
                for (int i = 0; i < 3 && 1 + i * 4 < bytes.Length; i++)
                    parts[i] = BitConverter.ToInt32(bytes, 1 + i * 4);
                return new decimal(parts[0], parts[1], parts[2], bytes[0] == 0, t.Scale);
            default:
                return bytes.Length switch { 1 => (object)(int)bytes[0], 2 => (int)BitConverter.ToInt16(bytes), 4 => BitConverter.ToInt32(bytes), _ => BitConverter.ToInt64(bytes) };
        }
    }
}

/// <summary>Writes TDS tokens, little-endian, into one message.</summary>
class TdsWriter
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly MemoryStream buffer = new();

    public byte[] ToArray() => buffer.ToArray();
    public TdsWriter Bytes(params byte[] b) { buffer.Write(b); return this; }
    public TdsWriter U16(int v) => Bytes(BitConverter.GetBytes((ushort)v));
    public TdsWriter U32(int v) => Bytes(BitConverter.GetBytes(v));
    TdsWriter BVarChar(string s) => Bytes((byte)s.Length).Bytes(Encoding.Unicode.GetBytes(s));

    public void Done(byte token, byte status, byte command, long rows) => Bytes(token, status, 0, command, 0).Bytes(BitConverter.GetBytes(rows));

    public void EnvChange(byte type, string now, string before)
    {
        var body = new TdsWriter().Bytes(type).BVarChar(now).BVarChar(before).ToArray();
        Bytes(0xE3).U16(body.Length).Bytes(body);
    }

    /// <summary>An ERROR (0xAA) or INFO (0xAB) token.</summary>
    public void Message(byte token, string text, byte severity)
    {
        var body = new TdsWriter().U32(50000).Bytes(1, severity).U16(text.Length).Bytes(Encoding.Unicode.GetBytes(text)).BVarChar("Stubs").BVarChar("").U32(1).ToArray();
        Bytes(token).U16(body.Length).Bytes(body);
    }

    public void ColMetadata(List<Column> columns)
    {
        Bytes(0x81).U16(columns.Count);
        foreach (var c in columns)
        {
            U32(0).U16(0x0009).Bytes(c.Type.Type);
            if (c.Type.Type == 0xE7)
                U16(c.Type.MaxLen).Bytes(Collation);
            else if (c.Type.Type == 0xA5)
                U16(c.Type.MaxLen);
            else
                Bytes((byte)c.Type.MaxLen);
            BVarChar(c.Name);
        }
    }

    public TdsWriter Value(TypeInfo t, object value)
    {
        if (t.Plp)
        {
            if (value == null)
                return Bytes(BitConverter.GetBytes(ulong.MaxValue));
            var bytes = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value));
            Bytes(BitConverter.GetBytes((ulong)bytes.Length));
            if (bytes.Length > 0)
                U32(bytes.Length).Bytes(bytes);
            return U32(0);
        }
        if (value == null)
            return Bytes(0);
        switch (t.Type)
        {
            case 0x26: return t.MaxLen == 8 ? Bytes(8).Bytes(BitConverter.GetBytes(Convert.ToInt64(value))) : Bytes(4).U32(Convert.ToInt32(value));
            case 0x6D: return Bytes(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(value)));
            case 0x68: return Bytes(1, (byte)((bool)value ? 1 : 0));
            default:
                var time = (DateTime)value;
                long ticks = Math.Min((long)Math.Round(time.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond), 300L * 86400 - 1);
                return Bytes(8).U32((time.Date - new DateTime(1900, 1, 1)).Days).U32((int)ticks);
        }
    }
}
