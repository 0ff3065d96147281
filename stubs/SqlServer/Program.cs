// SQL Server stand-in: no SQL Server can be had on these machines, so this small program listens on
// 127.0.0.1:1433, speaks as much TDS 7.4 as the project's System.Data.SqlClient calls need (prelogin,
// login, SQL batches, RPC sp_executesql, transactions, errors, browse-mode metadata for
// SqlCommandBuilder) and hands every statement on to one in-memory SQLite database, after TSql.cs has
// rewritten the T-SQL that SQLite lacks. At start it runs the T-SQL scripts named on its command line.
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

/// <summary>
/// Every connection shares the one Database, so sessions see each other's uncommitted changes,
/// unlike SQL Server, which keeps each session's transaction to itself. Each connection's messages
/// are answered one at a time in arrival order, and the prelogin reply always refuses encryption.
/// </summary>
static class Program
{
    static void Main(string[] args)
    {
        var db = new Database();
        foreach (var script in args)
            db.RunScript(File.ReadAllText(script));

        var listener = new TcpListener(IPAddress.Loopback, 1433);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, db).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>One result set of a statement: its column names and types, its rows, and the table it reads.</summary>
class Result
{
    public string[] Names;
    public ColType[] Types;
    public List<object[]> Rows = new();
    public string[] BaseTable;
    public int Count;
    public int[] Scales;
}

enum ColType { Int, BigInt, Decimal, Bit, DateTime, NVarChar }

/// <summary>A client connection: reads TDS messages and answers them.</summary>
class Session
{
    const int PacketSize = 4096;
    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly Database db;
    bool fmtOnly, browse, inTransaction;

    public Session(TcpClient client, Database db)
    {
        this.client = client;
        this.db = db;
        stream = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, message) = ReadMessage();
                var reply = new Tokens();
                switch (type)
                {
                    case 0x12: Prelogin(reply); break;
                    // The login message is never read, so any user name and password is accepted,
                    // unlike SQL Server, which checks them; the reply always names master as the
                    // database.
                    case 0x10: Login(reply); break;
                    case 0x01: Batch(new Reader(message), reply); break;
                    case 0x03: Rpc(new Reader(message), reply); break;
                    case 0x0E: Transaction(new Reader(message), reply); break;
                    // An attention is only acknowledged, because the request it would cancel has
                    // already been answered in full.
                    case 0x06: reply.Done(0xFD, 0x0020, 0); break;
                    default: return;
                }
                Send(reply.ToArray());
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
        finally
        {
            if (inTransaction) db.EndTransaction(false);
            client.Close();
        }
    }

    (byte, byte[]) ReadMessage()
    {
        var message = new MemoryStream();
        byte type, status;
        do
        {
            var header = ReadExactly(8);
            type = header[0];
            status = header[1];
            int length = (header[2] << 8) | header[3];
            message.Write(ReadExactly(length - 8));
        } while ((status & 0x01) == 0);
        return (type, message.ToArray());
    }

    byte[] ReadExactly(int count)
    {
        var buffer = new byte[count];
        int read = 0;
        while (read < count)
        {
            int n = stream.Read(buffer, read, count - read);
            if (n == 0) throw new EndOfStreamException();
            read += n;
        }
        return buffer;
    }

    void Send(byte[] payload)
    {
        int offset = 0;
        byte packetId = 1;
        do
        {
            int chunk = Math.Min(PacketSize - 8, payload.Length - offset);
            bool last = offset + chunk == payload.Length;
            int length = chunk + 8;
            var packet = new byte[length];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)(length >> 8);
            packet[3] = (byte)length;
            packet[6] = packetId++;
            Array.Copy(payload, offset, packet, 8, chunk);
            stream.Write(packet);
            offset += chunk;
        } while (offset < payload.Length);
    }

    static void Prelogin(Tokens reply)
    {
        // Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off), then their data.
        byte[][] data = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int offset = data.Length * 5 + 1;
        for (int i = 0; i < data.Length; i++)
        {
            reply.U8((byte)i).U16BE(offset).U16BE(data[i].Length);
            offset += data[i].Length;
        }
        reply.U8(0xFF);
        foreach (var d in data) reply.Bytes(d);
    }

    static void Login(Tokens reply)
    {
        reply.EnvChange(1, w => w.BVarChar("NOKTA").BVarChar("master"));
        reply.EnvChange(7, w => w.U8(5).Bytes(Tokens.Collation).U8(0));
        reply.EnvChange(4, w => w.BVarChar(PacketSize.ToString()).BVarChar(PacketSize.ToString()));
        var ack = new Tokens().U8(1).Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }).BVarChar("Microsoft SQL Server").Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        reply.U8(0xAD).U16(ack.Length).Bytes(ack.ToArray());
        reply.Done(0xFD, 0, 0);
    }

    static void SkipAllHeaders(Reader r) => r.Skip((int)r.U32() - 4);

    void Batch(Reader r, Tokens reply)
    {
        SkipAllHeaders(r);
        Execute(r.Unicode(r.Remaining / 2), new Dictionary<string, object>(), reply, 0xFD);
        reply.Done(0xFD, 0, 0);
    }

    void Rpc(Reader r, Tokens reply)
    {
        SkipAllHeaders(r);
        int nameLength = r.U16();
        // The procedure name or id is read and dropped, and every RPC runs as sp_executesql,
        // unlike SQL Server, which runs the named procedure; output parameters are never sent
        // back.
        if (nameLength == 0xFFFF) r.U16(); else r.Unicode(nameLength);
        r.U16();
        // sp_executesql: the statement, the parameters' declarations, then their values by name.
        var values = new List<(string Name, object Value)>();
        while (r.Remaining > 0)
        {
            string name = r.Unicode(r.U8());
            r.U8();
            values.Add((name, r.Value()));
        }
        string statement = (string)values[0].Value;
        var parameters = values.Skip(2).ToDictionary(v => v.Name, v => v.Value);
        Execute(statement, parameters, reply, 0xFF);
        // The return status is always 0, whatever the statement did.
        reply.U8(0x79).U32(0);
        reply.Done(0xFE, 0, 0);
    }

    void Transaction(Reader r, Tokens reply)
    {
        SkipAllHeaders(r);
        int request = r.U16();
        if (request == 5)
        {
            // Only one transaction can be open on the shared database. If another session already
            // holds it, BEGIN is still acknowledged, but this session's statements run inside the
            // other session's transaction.
            inTransaction = db.BeginTransaction();
            reply.EnvChange(8, w => w.U8(8).Bytes(BitConverter.GetBytes(1L)).U8(0));
        }
        else if (request == 7 || request == 8)
        {
            if (inTransaction) db.EndTransaction(request == 7);
            inTransaction = false;
            reply.EnvChange((byte)(request == 7 ? 9 : 10), w => w.U8(0).U8(8).Bytes(BitConverter.GetBytes(1L)));
        }
        reply.Done(0xFD, 0, 0);
    }

    /// <summary>Runs each statement of a batch; a failing one ends the batch with an ERROR token.</summary>
    void Execute(string batch, Dictionary<string, object> parameters, Tokens reply, byte doneToken)
    {
        // SqlClient puts SET FMTONLY / NO_BROWSETABLE before and after a KeyInfo|SchemaOnly select, without semicolons.
        batch = System.Text.RegularExpressions.Regex.Replace(batch, @"\bSET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\b", ";$0;", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        foreach (var statement in TSql.SplitStatements(batch))
        {
            var set = System.Text.RegularExpressions.Regex.Match(statement.ToUpperInvariant(), @"^\s*SET\s+(\w+)\s+(\w+)");
            if (set.Success)
            {
                if (set.Groups[1].Value == "FMTONLY") fmtOnly = set.Groups[2].Value == "ON";
                if (set.Groups[1].Value == "NO_BROWSETABLE") browse = set.Groups[2].Value == "ON";
                reply.Done(doneToken, 0x0001, 0);
                continue;
            }
            Result result;
            try
            {
                result = db.Run(statement, parameters);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message + " in: " + statement);
                // Every failure is sent as error 50000 with severity 16, whatever its cause,
                // unlike SQL Server, which sends the error's own number.
                reply.Error(e.Message);
                reply.Done(doneToken, 0x0003, 0);
                return;
            }
            if (result.Names != null)
            {
                reply.ColumnMetadata(result);
                if (browse && result.BaseTable != null) reply.BrowseInfo(result);
                if (!fmtOnly)
                    foreach (var row in result.Rows) reply.Row(result, row);
            }
            reply.Done(doneToken, 0x0011, fmtOnly ? 0 : result.Count);
        }
    }
}

/// <summary>Reads the little-endian values of a client message.</summary>
class Reader
{
    readonly byte[] data;
    int pos;
    public Reader(byte[] data) { this.data = data; }
    public int Remaining => data.Length - pos;
    public void Skip(int n) => pos += n;
    public byte U8() => data[pos++];
    public int U16() { int v = BitConverter.ToUInt16(data, pos); pos += 2; return v; }
    public uint U32() { uint v = BitConverter.ToUInt32(data, pos); pos += 4; return v; }
    public byte[] Bytes(int n) { var b = data[pos..(pos + n)]; pos += n; return b; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

    /// <summary>Reads a parameter's TYPE_INFO and value, as the SqlClient sends them.</summary>
    public object Value()
    {
        byte type = U8();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F:
            {
                U8();
                int length = U8();
                if (length == 0) return null;
                var b = Bytes(length);
                if (type == 0x6D) return length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
                if (type == 0x6F) return BitConverter.ToInt32(b, 0) + BitConverter.ToUInt32(b, 4) / 300.0 / 86400;
                long v = 0;
                for (int i = length - 1; i >= 0; i--) v = (v << 8) | b[i];
                return length switch { 1 => (long)b[0], 2 => (long)(short)v, 4 => (long)(int)v, _ => v };
            }
            case 0x6A: case 0x6C:
            {
                U8(); U8();
                int scale = U8();
                int length = U8();
                if (length == 0) return null;
                bool positive = U8() == 1;
                var magnitude = new BigInteger(Bytes(length - 1), isUnsigned: true);
                double value = (double)magnitude / Math.Pow(10, scale);
                return positive ? value : -value;
            }
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
            {
                int maxLength = U16();
                if (type != 0xA5 && type != 0xAD) Skip(5);
                byte[] bytes;
                if (maxLength == 0xFFFF)
                {
                    ulong total = BitConverter.ToUInt64(Bytes(8));
                    if (total == ulong.MaxValue) return null;
                    var plp = new MemoryStream();
                    for (uint chunk = U32(); chunk > 0; chunk = U32()) plp.Write(Bytes((int)chunk));
                    bytes = plp.ToArray();
                }
                else
                {
                    int length = U16();
                    if (length == 0xFFFF) return null;
                    bytes = Bytes(length);
                }
                if (type == 0xA5 || type == 0xAD) return bytes;
                return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
            }
            default:
                throw new InvalidDataException("parameter type 0x" + type.ToString("X2") + " is not supported");
        }
    }
}

/// <summary>Writes the tokens of a server reply.</summary>
class Tokens
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly MemoryStream buffer = new();
    public int Length => (int)buffer.Length;
    public byte[] ToArray() => buffer.ToArray();

    public Tokens U8(byte v) { buffer.WriteByte(v); return this; }
    public Tokens U16(int v) => Bytes(BitConverter.GetBytes((ushort)v));
    public Tokens U16BE(int v) => U8((byte)(v >> 8)).U8((byte)v);
    public Tokens U32(int v) => Bytes(BitConverter.GetBytes(v));
    public Tokens Bytes(byte[] b) { buffer.Write(b); return this; }
    public Tokens BVarChar(string s) => U8((byte)s.Length).Bytes(Encoding.Unicode.GetBytes(s));
    public Tokens UsVarChar(string s) => U16(s.Length).Bytes(Encoding.Unicode.GetBytes(s));

    public void EnvChange(byte type, Action<Tokens> values)
    {
        var body = new Tokens().U8(type);
        values(body);
        U8(0xE3).U16(body.Length).Bytes(body.ToArray());
    }

    public void Done(byte token, int status, long count) => U8(token).U16(status).U16(0xC1).Bytes(BitConverter.GetBytes(count));

    public void Error(string message)
    {
        var body = new Tokens().U32(50000).U8(1).U8(16).UsVarChar(message).BVarChar("SqlServerStandIn").BVarChar("").U32(1);
        U8(0xAA).U16(body.Length).Bytes(body.ToArray());
    }

    public void ColumnMetadata(Result result)
    {
        U8(0x81).U16(result.Names.Length);
        for (int i = 0; i < result.Names.Length; i++)
        {
            // Every column is flagged nullable. Text columns are all described as nvarchar of 8000
            // bytes and decimals as precision 38, whatever the table declares.
            U32(0).U16(0x0009);
            switch (result.Types[i])
            {
                case ColType.Int: U8(0x26).U8(4); break;
                case ColType.BigInt: U8(0x26).U8(8); break;
                case ColType.Bit: U8(0x68).U8(1); break;
                case ColType.DateTime: U8(0x6F).U8(8); break;
                case ColType.Decimal: U8(0x6A).U8(17).U8(38).U8((byte)result.Scales[i]); break;
                default: U8(0xE7).U16(8000).Bytes(Collation); break;
            }
            BVarChar(result.Names[i]);
        }
    }

    /// <summary>TABNAME and COLINFO: every column comes from the one base table the select reads.</summary>
    public void BrowseInfo(Result result)
    {
        var table = new Tokens().U8((byte)result.BaseTable.Length);
        foreach (var part in result.BaseTable) table.UsVarChar(part);
        U8(0xA4).U16(table.Length).Bytes(table.ToArray());
        U8(0xA5).U16(result.Names.Length * 3);
        for (int i = 0; i < result.Names.Length; i++) U8((byte)(i + 1)).U8(1).U8(0);
    }

    public void Row(Result result, object[] row)
    {
        U8(0xD1);
        for (int i = 0; i < row.Length; i++)
        {
            object v = row[i];
            switch (result.Types[i])
            {
                case ColType.Int:
                    if (v == null) U8(0); else U8(4).U32((int)Convert.ToInt64(v));
                    break;
                case ColType.BigInt:
                    if (v == null) U8(0); else U8(8).Bytes(BitConverter.GetBytes(Convert.ToInt64(v)));
                    break;
                case ColType.Bit:
                    if (v == null) U8(0); else U8(1).U8((byte)(Convert.ToInt64(v) != 0 ? 1 : 0));
                    break;
                case ColType.DateTime:
                    if (v == null) { U8(0); break; }
                    double days = Convert.ToDouble(v);
                    int whole = (int)Math.Floor(days);
                    U8(8).U32(whole).U32((int)Math.Round((days - whole) * 86400 * 300));
                    break;
                case ColType.Decimal:
                    if (v == null) { U8(0); break; }
                    decimal d = Database.ToDecimal(v);
                    var unscaled = new BigInteger(decimal.Round(d * Database.Pow10(result.Scales[i]), 0));
                    var magnitude = BigInteger.Abs(unscaled).ToByteArray(isUnsigned: true);
                    U8(17).U8((byte)(unscaled.Sign < 0 ? 0 : 1)).Bytes(magnitude).Bytes(new byte[16 - magnitude.Length]);
                    break;
                default:
                    if (v == null) { U16(0xFFFF); break; }
                    var text = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                    U16(text.Length).Bytes(text);
                    break;
            }
        }
    }
}
