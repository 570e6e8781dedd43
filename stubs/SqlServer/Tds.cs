// Stand-in for SQL Server (TDS server forwarding to MariaDB): TDS token writing, result column types and
// RPC parameter decoding, written from the MS-TDS specification.
// Result types: bool / BIT(1) -> bit; tinyint unsigned -> tinyint; tinyint, smallint -> smallint;
// smallint unsigned, int -> int; int unsigned, bigint (signed or not) -> bigint; float -> real; double -> float;
// decimal -> decimal(p<=38, s); DATETIME/DATE/TIMESTAMP -> datetime; CHAR(36) Guid -> uniqueidentifier;
// blobs -> varbinary(8000|max); strings and anything else (e.g. TIME) -> nvarchar(4000|max) as text.
using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Text;
using MySqlConnector;

/// <summary>
/// TdsColumn maps each MariaDB column to a TDS type by its .NET field type, and TdsWriter builds
/// each reply in memory for Session to send. TdsReader decodes RPC parameters, and any parameter
/// type outside its switch makes the whole RPC end in an error.
/// </summary>
class TdsColumn
{
    public string Name;
    public byte Type, Prec, Scale;
    public int Len;   // 1-byte length for fixed types, 2-byte max length (0xFFFF = PLP max) for 0xE7 / 0xA5

    public static TdsColumn[] Describe(MySqlDataReader r)
    {
        var schema = r.GetColumnSchema();
        var cols = new TdsColumn[r.FieldCount];
        for (int i = 0; i < cols.Length; i++)
        {
            var s = (MySqlDbColumn)schema[i];
            Type t = r.GetFieldType(i);
            int size = s.ColumnSize ?? 0;
            var c = cols[i] = new TdsColumn { Name = r.GetName(i) };
            if (t == typeof(bool) || (s.ProviderType == MySqlDbType.Bit && size == 1)) { c.Type = 0x68; c.Len = 1; }
            else if (t == typeof(byte)) { c.Type = 0x26; c.Len = 1; }
            else if (t == typeof(sbyte) || t == typeof(short)) { c.Type = 0x26; c.Len = 2; }
            else if (t == typeof(ushort) || t == typeof(int)) { c.Type = 0x26; c.Len = 4; }
            else if (t == typeof(uint) || t == typeof(long) || t == typeof(ulong)) { c.Type = 0x26; c.Len = 8; }
            else if (t == typeof(float)) { c.Type = 0x6D; c.Len = 4; }
            else if (t == typeof(double)) { c.Type = 0x6D; c.Len = 8; }
            else if (t == typeof(DateTime)) { c.Type = 0x6F; c.Len = 8; }
            else if (t == typeof(Guid)) { c.Type = 0x24; c.Len = 16; }
            else if (t == typeof(decimal))
            {
                c.Type = 0x6A; c.Len = 17;
                c.Prec = (byte)Math.Min(38, Math.Max(1, s.NumericPrecision ?? 38));
                c.Scale = (byte)Math.Min(c.Prec, s.NumericScale ?? 0);
            }
            else if (t == typeof(byte[])) { c.Type = 0xA5; c.Len = size > 0 && size <= 8000 ? 8000 : 0xFFFF; }
            else { c.Type = 0xE7; c.Len = size > 0 && size <= 4000 ? 8000 : 0xFFFF; }
        }
        return cols;
    }
}

class TdsWriter
{
    // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, case/kana/width-insensitive, sort id 52 (code page 1252)
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
    readonly MemoryStream s = new MemoryStream();

    public byte[] ToArray() { return s.ToArray(); }
    public void U8(int v) { s.WriteByte((byte)v); }
    public void U16(int v) { U8(v); U8(v >> 8); }
    public void U32(long v) { U16((int)v); U16((int)(v >> 16)); }
    public void U64(long v) { U32(v); U32(v >> 32); }
    public void Bytes(byte[] b) { s.Write(b, 0, b.Length); }
    void BStr(string t) { U8(t.Length); Bytes(Encoding.Unicode.GetBytes(t)); }
    void UsStr(string t) { U16(t.Length); Bytes(Encoding.Unicode.GetBytes(t)); }

    void Sized(byte token, Action<TdsWriter> body)
    {
        var t = new TdsWriter();
        body(t);
        byte[] b = t.ToArray();
        U8(token); U16(b.Length); Bytes(b);
    }

    public void EnvChange(int type, string newValue, string oldValue) { Sized(0xE3, t => { t.U8(type); t.BStr(newValue); t.BStr(oldValue); }); }
    public void EnvCollation() { Sized(0xE3, t => { t.U8(7); t.U8(5); t.Bytes(Collation); t.U8(0); }); }
    public void LoginAck()
    {
        // interface SQL_TSQL, TDS 7.4, program name and version 11.0.2100
        Sized(0xAD, t => { t.U8(1); t.Bytes(new byte[] { 0x74, 0, 0, 4 }); t.BStr("Microsoft SQL Server"); t.Bytes(new byte[] { 11, 0, 0x08, 0x34 }); });
    }
    public void Error(int number, string message)
    {
        if (message.Length > 4000) message = message.Substring(0, 4000);
        // The class is always 16, state and line number 1, and the server name "standin", whatever
        // the error was.
        Sized(0xAA, t => { t.U32(number); t.U8(1); t.U8(16); t.UsStr(message); t.BStr("standin"); t.BStr(""); t.U32(1); });
    }
    public void Done(byte token, int status, int curCmd, long count) { U8(token); U16(status); U16(curCmd); U64(count); }
    public void ReturnStatus(int value) { U8(0x79); U32(value); }

    public void ColMetadata(TdsColumn[] cols)
    {
        U8(0x81); U16(cols.Length);
        foreach (var c in cols)
        {
            U32(0);                                    // user type
            U16(0x09);   // nullable (SqlClient reads a non-nullable INTN as fixed INT4), updatable unknown
            U8(c.Type);
            if (c.Type == 0xE7 || c.Type == 0xA5) U16(c.Len); else U8(c.Len);
            // Every nvarchar column carries the fixed collation above, not the MariaDB column's
            // own.
            if (c.Type == 0xE7) Bytes(Collation);
            if (c.Type == 0x6A) { U8(c.Prec); U8(c.Scale); }
            BStr(c.Name);
        }
    }

    public void Row(TdsColumn[] cols, MySqlDataReader r)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Length; i++) Value(cols[i], r.IsDBNull(i) ? null : r.GetValue(i));
    }

    void Value(TdsColumn c, object v)
    {
        bool plp = c.Len == 0xFFFF, var = c.Type == 0xE7 || c.Type == 0xA5;
        if (v == null) { if (plp) U64(-1); else if (var) U16(0xFFFF); else U8(0); return; }
        switch (c.Type)
        {
            case 0x26:
                long n = v is ulong ? unchecked((long)(ulong)v) : Convert.ToInt64(v);
                U8(c.Len);
                for (int b = 0; b < c.Len; b++) U8((int)(n >> (8 * b)));
                break;
            case 0x68: U8(1); U8(Convert.ToBoolean(v) ? 1 : 0); break;
            case 0x6D:
                U8(c.Len);
                Bytes(c.Len == 4 ? BitConverter.GetBytes(Convert.ToSingle(v)) : BitConverter.GetBytes(Convert.ToDouble(v)));
                break;
            case 0x6A:
                var d = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(v)), c.Prec, c.Scale);
                U8(17); U8(d.IsPositive ? 1 : 0);
                foreach (int part in d.Data) U32(part);
                break;
            case 0x6F:
                var dt = (DateTime)v;
                long days = (dt.Date - Epoch1900).Days, ticks = (dt.TimeOfDay.Ticks * 3 + 50000) / 100000;   // 1/300 s
                if (ticks >= 25920000) { days++; ticks = 0; }
                U8(8); U32(days); U32(ticks);
                break;
            case 0x24: U8(16); Bytes(((Guid)v).ToByteArray()); break;
            default:
                byte[] data = c.Type == 0xA5 ? (byte[])v : Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                if (plp)
                {
                    U64(data.Length);
                    if (data.Length > 0) { U32(data.Length); Bytes(data); }
                    U32(0);
                }
                else
                {
                    int len = Math.Min(data.Length, 8000);
                    U16(len); s.Write(data, 0, len);
                }
                break;
        }
    }
}

static class TdsReader
{
    static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);

    // Reads one RPC parameter's TYPE_INFO and value at m[p]; returns null for NULL.
    public static object Value(byte[] m, ref int p)
    {
        byte t = m[p++];
        int len;
        switch (t)
        {
            case 0x1F: return null;                                                         // NULLTYPE
            case 0x30: return Fixed(0x26, 1, m, ref p); case 0x34: return Fixed(0x26, 2, m, ref p);
            case 0x38: return Fixed(0x26, 4, m, ref p); case 0x7F: return Fixed(0x26, 8, m, ref p);
            case 0x32: return Fixed(0x68, 1, m, ref p); case 0x3B: return Fixed(0x6D, 4, m, ref p);
            case 0x3E: return Fixed(0x6D, 8, m, ref p); case 0x3A: return Fixed(0x6F, 4, m, ref p);
            case 0x3D: return Fixed(0x6F, 8, m, ref p); case 0x7A: return Fixed(0x6E, 4, m, ref p);
            case 0x3C: return Fixed(0x6E, 8, m, ref p);
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:             // INTN BITN FLTN DATETIMN MONEYN GUID
                p++;
                len = m[p++];
                return len == 0 ? null : Fixed(t, len, m, ref p);
            case 0x6A: case 0x6C:                                                           // DECIMALN NUMERICN
            {
                byte prec = m[p + 1], scale = m[p + 2];
                len = m[p + 3];
                p += 4;
                if (len == 0) return null;
                var bits = new int[4];
                for (int i = 0; i < (len - 1) / 4; i++) bits[i] = BitConverter.ToInt32(m, p + 1 + 4 * i);
                var d = new SqlDecimal(prec, scale, m[p] == 1, bits);
                p += len;
                return d.Value;
            }
            case 0x28:                                                                      // DATEN
                len = m[p++];
                p += len;
                return len == 0 ? null : (object)DateTime.MinValue.AddDays(Int(m, p - 3, 3));
            case 0x29: case 0x2A: case 0x2B:                                                // TIMEN DATETIME2N DATETIMEOFFSETN
            {
                int scale = m[p++], timeLen = m[p] - (t == 0x29 ? 0 : t == 0x2A ? 3 : 5);
                len = m[p++];
                if (len == 0) return null;
                var time = TimeSpan.FromTicks(Int(m, p, timeLen) * (long)Math.Pow(10, 7 - scale));
                object result = time;
                if (t != 0x29)
                {
                    var dt = DateTime.MinValue.AddDays(Int(m, p + timeLen, 3)).Add(time);
                    // The offset is added to the UTC date and time and then dropped, giving a
                    // DateTime of local clock time instead of a DateTimeOffset.
                    result = t == 0x2A ? dt : dt.AddMinutes((short)Int(m, p + timeLen + 3, 2));
                }
                p += len;
                return result;
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:              // (N)VARCHAR (N)CHAR VARBINARY BINARY
            {
                int max = BitConverter.ToUInt16(m, p);
                p += 2 + (t == 0xA5 || t == 0xAD ? 0 : 5);
                byte[] data = max == 0xFFFF ? Plp(m, ref p) : Short(m, ref p);
                if (data == null || t == 0xA5 || t == 0xAD) return data;
                // Single-byte strings are read as Latin-1, whatever code page the five skipped
                // collation bytes name.
                return t == 0xE7 || t == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
            }
            default:
                throw new NotSupportedException("TDS parameter type 0x" + t.ToString("X2") + " is not supported by the stand-in");
        }
    }

    static object Fixed(byte t, int len, byte[] m, ref int p)
    {
        int at = p;
        p += len;
        switch (t)
        {
            case 0x26: return len == 1 ? m[at] : len == 2 ? BitConverter.ToInt16(m, at) : len == 4 ? (object)BitConverter.ToInt32(m, at) : BitConverter.ToInt64(m, at);
            case 0x68: return m[at] != 0;
            case 0x6D: return len == 4 ? (object)BitConverter.ToSingle(m, at) : BitConverter.ToDouble(m, at);
            case 0x6E: return (len == 4 ? BitConverter.ToInt32(m, at) : ((long)BitConverter.ToInt32(m, at) << 32) | BitConverter.ToUInt32(m, at + 4)) / 10000m;
            case 0x24: return new Guid(new ReadOnlySpan<byte>(m, at, 16));
            default:   // 0x6F DATETIMN: days + 1/300 s, or smalldatetime days + minutes
                return len == 4 ? Epoch1900.AddDays(BitConverter.ToUInt16(m, at)).AddMinutes(BitConverter.ToUInt16(m, at + 2))
                    : Epoch1900.AddDays(BitConverter.ToInt32(m, at)).AddTicks((BitConverter.ToUInt32(m, at + 4) * 100000L + 1) / 3);
        }
    }

    static long Int(byte[] m, int at, int len)
    {
        long v = 0;
        for (int i = len - 1; i >= 0; i--) v = (v << 8) | m[at + i];
        return v;
    }

    static byte[] Short(byte[] m, ref int p)
    {
        int len = BitConverter.ToUInt16(m, p);
        p += 2;
        if (len == 0xFFFF) return null;
        var data = new byte[len];
        Array.Copy(m, p, data, 0, len);
        p += len;
        return data;
    }

    static byte[] Plp(byte[] m, ref int p)
    {
        ulong total = BitConverter.ToUInt64(m, p);
        p += 8;
        if (total == ulong.MaxValue) return null;
        var data = new MemoryStream();
        for (int n; (n = BitConverter.ToInt32(m, p)) != 0; p += n) { p += 4; data.Write(m, p, n); }
        p += 4;
        return data.ToArray();
    }
}
