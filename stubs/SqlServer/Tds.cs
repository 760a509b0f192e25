// TDS 7.4 building blocks: byte buffers, token writers and the data types used in both directions.
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServer;

/// <summary>An error that goes back to the client as an ERROR token.</summary>
sealed class SqlError : Exception
{
    public int Number { get; }
    public int Class { get; }
    public SqlError(int number, string message, int cls = 16) : base(message) { Number = number; Class = cls; }
}

/// <summary>Little-endian writer for the reply stream.</summary>
sealed class TdsWriter
{
    readonly MemoryStream ms = new();
    public long Length => ms.Length;
    public byte[] ToArray() => ms.ToArray();
    public void Clear() => ms.SetLength(0);
    public void U8(int v) => ms.WriteByte((byte)v);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); ms.Write(b); }
    public void U32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); ms.Write(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); ms.Write(b); }
    public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);
    public void Utf16(string s) => Bytes(Encoding.Unicode.GetBytes(s));
    public void BVarChar(string s) { s ??= ""; if (s.Length > 255) s = s[..255]; U8(s.Length); Utf16(s); }
    public void UsVarChar(string s) { s ??= ""; if (s.Length > 65535) s = s[..65535]; U16(s.Length); Utf16(s); }

    /// <summary>Writes a token whose body is prefixed by its u16 length.</summary>
    public void Token(byte token, Action<TdsWriter> body)
    {
        var inner = new TdsWriter();
        body(inner);
        U8(token);
        U16((int)inner.Length);
        Bytes(inner.ToArray());
    }
}

/// <summary>Little-endian reader over one request message.</summary>
sealed class TdsReader
{
    readonly byte[] b;
    public int Pos;
    public TdsReader(byte[] data, int pos = 0) { b = data; Pos = pos; }
    public bool More => Pos < b.Length;
    public int Left => b.Length - Pos;
    void Need(int n) { if (Pos + n > b.Length) throw new SqlError(4002, "The incoming tabular data stream (TDS) protocol stream is incorrect."); }
    public byte U8() { Need(1); return b[Pos++]; }
    public byte Peek() { Need(1); return b[Pos]; }
    public ushort U16() { Need(2); var v = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(Pos)); Pos += 2; return v; }
    public int I32() { Need(4); var v = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(Pos)); Pos += 4; return v; }
    public uint U32() { Need(4); var v = BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(Pos)); Pos += 4; return v; }
    public long I64() { Need(8); var v = BinaryPrimitives.ReadInt64LittleEndian(b.AsSpan(Pos)); Pos += 8; return v; }
    public ulong U64() { Need(8); var v = BinaryPrimitives.ReadUInt64LittleEndian(b.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { Need(n); var r = b.AsSpan(Pos, n).ToArray(); Pos += n; return r; }
    public string Utf16(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string BVarChar() => Utf16(U8());
    public string At(int offset, int chars) => Encoding.Unicode.GetString(b, offset, chars * 2);
}

/// <summary>A TDS data type with its length, precision and scale.</summary>
sealed class TdsType
{
    public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, MoneyN = 0x6E, DateTimN = 0x6F, GuidN = 0x24,
        DecimalN = 0x6A, NumericN = 0x6C, DateN = 0x28, TimeN = 0x29, DateTime2N = 0x2A, DateTimeOffsetN = 0x2B,
        NVarChar = 0xE7, NChar = 0xEF, VarChar = 0xA7, Char = 0xAF, VarBinary = 0xA5, Binary = 0xAD,
        Text = 0x23, NText = 0x63, Image = 0x22, Xml = 0xF1;

    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public byte Code;
    public int Len;
    public byte Prec, Scale;
    public bool Plp;
    public bool Fixed; // a fixed-length request type such as INT4: its value has no length byte

    public TdsType(byte code, int len = 0, byte prec = 0, byte scale = 0, bool plp = false) { Code = code; Len = len; Prec = prec; Scale = scale; Plp = plp; }

    /// <summary>The type to send back for an output parameter that came in as this type.</summary>
    public TdsType ForReply() => Code switch
    {
        Text or NText or Xml => new(NVarChar, 0xFFFF, plp: true),
        Image => new(VarBinary, 0xFFFF, plp: true),
        DateTimeOffsetN => new(DateTime2N, scale: Scale),
        IntN when Len == 0 => new(IntN, 4),
        _ => new(Code, Len, Prec, Scale, Plp),
    };

    public bool IsText => Code is NVarChar or NChar or VarChar or Char or Text or NText or Xml;
    public bool IsUnicode => Code is NVarChar or NChar or NText or Xml;
    public bool IsBinary => Code is VarBinary or Binary or Image;

    public static TdsType NVarCharFor(int chars) => chars > 4000 ? new(NVarChar, 0xFFFF, plp: true) : new(NVarChar, Math.Max(1, chars) * 2);
    public static TdsType VarBinaryFor(int bytes) => bytes > 8000 ? new(VarBinary, 0xFFFF, plp: true) : new(VarBinary, Math.Max(1, bytes));

    static readonly DateTime Base1900 = new(1900, 1, 1);

    public void WriteInfo(TdsWriter w)
    {
        w.U8(Code);
        switch (Code)
        {
            case IntN: case BitN: case FltN: case MoneyN: case DateTimN: case GuidN: w.U8(Len); break;
            case DecimalN: case NumericN: w.U8(17); w.U8(Prec); w.U8(Scale); break;
            case DateN: break;
            case TimeN: case DateTime2N: case DateTimeOffsetN: w.U8(Scale); break;
            case NVarChar: case NChar: case VarChar: case Char: w.U16(Plp ? 0xFFFF : Len); w.Bytes(Collation); break;
            case VarBinary: case Binary: w.U16(Plp ? 0xFFFF : Len); break;
            // TEXT, NTEXT, IMAGE, XML and other type codes cannot be described here and raise an
            // error in this stub, unlike SQL Server, which sends TYPE_INFO for those types;
            // ForReply maps TEXT, NTEXT, XML and IMAGE to PLP NVARCHAR or VARBINARY before this
            // point.
            default: throw new SqlError(50000, $"Type 0x{Code:X2} cannot be sent.");
        }
    }

    /// <summary>Converts a value to what this type carries and writes it.</summary>
    public void WriteValue(TdsWriter w, object v)
    {
        if (v is DBNull) v = null;
        if (v == null)
        {
            if (Plp) { w.I64(-1); return; }
            if (Code is NVarChar or NChar or VarChar or Char or VarBinary or Binary) w.U16(0xFFFF); else w.U8(0);
            return;
        }
        var inv = CultureInfo.InvariantCulture;
        switch (Code)
        {
            case IntN:
                long l = Convert.ToInt64(v is string s0 ? decimal.Parse(s0, inv) : v, inv);
                w.U8(Len);
                if (Len == 1) w.U8((byte)l); else if (Len == 2) w.U16((ushort)(short)l); else if (Len == 4) w.I32((int)l); else w.I64(l);
                break;
            case BitN: w.U8(1); w.U8(ToBool(v) ? 1 : 0); break;
            case FltN:
                double d = Convert.ToDouble(v, inv);
                w.U8(Len);
                if (Len == 4) w.Bytes(BitConverter.GetBytes((float)d)); else w.Bytes(BitConverter.GetBytes(d));
                break;
            case MoneyN:
                long m = (long)Math.Round(Convert.ToDecimal(v, inv) * 10000m);
                w.U8(Len);
                if (Len == 4) w.I32((int)m); else { w.I32((int)(m >> 32)); w.U32((uint)m); }
                break;
            case DateTimN:
                var dt = ToDate(v);
                // A DATETIME value before 1753-01-01 is written as NULL (length byte 0) in this
                // stub, unlike SQL Server, which raises an out-of-range conversion error instead
                // of sending the value.
                if (dt < new DateTime(1753, 1, 1)) { w.U8(0); break; }
                long ticks = (dt - Base1900).Ticks;
                int days = (int)Math.Floor((double)ticks / TimeSpan.TicksPerDay);
                long rest = ticks - days * TimeSpan.TicksPerDay;
                long t300 = (rest * 300 + TimeSpan.TicksPerSecond / 2) / TimeSpan.TicksPerSecond;
                if (Len == 4) { w.U8(4); w.U16(days); w.U16((int)(rest / TimeSpan.TicksPerMinute)); }
                else { w.U8(8); w.I32(days); w.I32((int)t300); }
                break;
            case GuidN: w.U8(16); w.Bytes((v is Guid g ? g : Guid.Parse(Convert.ToString(v, inv)!)).ToByteArray()); break;
            case DecimalN: case NumericN: WriteDecimal(w, Convert.ToDecimal(v is string s1 ? decimal.Parse(s1, inv) : v, inv)); break;
            case DateN: w.U8(3); WriteDays(w, ToDate(v)); break;
            case TimeN: { var len = TimeLen(Scale); w.U8(len); WriteTime(w, ToTime(v), len); break; }
            case DateTime2N: { var dt2 = ToDate(v); var len = TimeLen(Scale); w.U8(len + 3); WriteTime(w, dt2.TimeOfDay, len); WriteDays(w, dt2); break; }
            default:
                byte[] data = IsText ? (IsUnicode ? Encoding.Unicode : Encoding.Latin1).GetBytes(ToText(v)) : ToBytes(v);
                if (Plp) { w.I64(data.Length); if (data.Length > 0) { w.I32(data.Length); w.Bytes(data); } w.I32(0); }
                else { w.U16(data.Length); w.Bytes(data); }
                break;
        }
    }

    static int TimeLen(byte scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
    void WriteTime(TdsWriter w, TimeSpan t, int len)
    {
        long units = t.Ticks / (long)Math.Pow(10, 7 - Scale);
        for (int i = 0; i < len; i++) w.U8((int)(units >> (8 * i)));
    }
    static void WriteDays(TdsWriter w, DateTime d)
    {
        int days = (int)(d.Date - DateTime.MinValue).TotalDays;
        w.U8(days); w.U8(days >> 8); w.U8(days >> 16);
    }

    void WriteDecimal(TdsWriter w, decimal v)
    {
        v = Math.Round(v, Scale, MidpointRounding.AwayFromZero);
        var bits = decimal.GetBits(v);
        var mag = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
        int cur = (bits[3] >> 16) & 0xFF;
        if (cur < Scale) mag *= BigInteger.Pow(10, Scale - cur);
        else if (cur > Scale) mag /= BigInteger.Pow(10, cur - Scale);
        w.U8(17);
        w.U8(v < 0 ? 0 : 1);
        var bytes = mag.ToByteArray(isUnsigned: true, isBigEndian: false);
        var buf = new byte[16];
        Array.Copy(bytes, buf, Math.Min(16, bytes.Length));
        w.Bytes(buf);
    }

    public static bool ToBool(object v) => v switch
    {
        bool b => b,
        string s => s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase),
        byte[] a => a.Any(x => x != 0),
        _ => Convert.ToDecimal(v, CultureInfo.InvariantCulture) != 0,
    };

    public static DateTime ToDate(object v) => v switch
    {
        DateTime d => d,
        DateTimeOffset o => o.DateTime,
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        byte[] a => DateTime.Parse(Encoding.UTF8.GetString(a), CultureInfo.InvariantCulture),
        _ => DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture)!, CultureInfo.InvariantCulture),
    };

    static TimeSpan ToTime(object v) => v switch
    {
        TimeSpan t => t,
        DateTime d => d.TimeOfDay,
        _ => TimeSpan.Parse(Convert.ToString(v, CultureInfo.InvariantCulture)!, CultureInfo.InvariantCulture),
    };

    public static string ToText(object v) => v switch
    {
        string s => s,
        byte[] a => Encoding.UTF8.GetString(a),
        DateTime d => d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture),
        bool b => b ? "1" : "0",
        _ => Convert.ToString(v, CultureInfo.InvariantCulture),
    };

    static byte[] ToBytes(object v) => v switch
    {
        byte[] a => a,
        Guid g => g.ToByteArray(),
        _ => Encoding.UTF8.GetBytes(ToText(v)),
    };

    // Fixed-length request types (NULL, INT1/2/4/8, BIT, FLT4/8, MONEY/4, DATETIME/4) as their nullable forms.
    static readonly Dictionary<byte, (byte code, int len)> FixedTypes = new()
    {
        [0x1F] = (IntN, 0), [0x30] = (IntN, 1), [0x34] = (IntN, 2), [0x38] = (IntN, 4), [0x7F] = (IntN, 8), [0x32] = (BitN, 1),
        [0x3B] = (FltN, 4), [0x3E] = (FltN, 8), [0x3C] = (MoneyN, 8), [0x7A] = (MoneyN, 4), [0x3D] = (DateTimN, 8), [0x3A] = (DateTimN, 4),
    };

    /// <summary>Reads an RPC parameter's TYPE_INFO.</summary>
    public static TdsType ReadInfo(TdsReader r)
    {
        byte c = r.U8();
        if (FixedTypes.TryGetValue(c, out var f)) return new TdsType(f.code, f.len) { Fixed = true };
        switch (c)
        {
            case IntN: case BitN: case FltN: case MoneyN: case DateTimN: case GuidN: return new TdsType(c, r.U8());
            case DecimalN: case NumericN: { r.U8(); byte p = r.U8(), s = r.U8(); return new TdsType(c, 17, p, s); }
            case DateN: return new TdsType(c);
            case TimeN: case DateTime2N: case DateTimeOffsetN: return new TdsType(c, scale: r.U8());
            case NVarChar: case NChar: case VarChar: case Char:
                { int len = r.U16(); r.Bytes(5); return new TdsType(c, len, plp: len == 0xFFFF); }
            case VarBinary: case Binary:
                { int len = r.U16(); return new TdsType(c, len, plp: len == 0xFFFF); }
            case Text: case NText: case Image:
                { int len = r.I32(); if (c != Image) r.Bytes(5); return new TdsType(c, len); }
            // A nonzero schema-present byte is rejected in this stub, unlike SQL Server, which
            // accepts XML parameters typed by a schema collection.
            case Xml: { if (r.U8() != 0) throw new SqlError(50000, "XML schema collections are not supported."); return new TdsType(c, 0xFFFF, plp: true); }
            default: throw new SqlError(50000, $"Parameter type 0x{c:X2} is not supported.");
        }
    }

    /// <summary>Reads a parameter value of this type.</summary>
    public object ReadValue(TdsReader r)
    {
                int len;
        switch (Code)
        {
            case IntN: case BitN: case FltN: case MoneyN: case DateTimN: case GuidN:
            case DecimalN: case NumericN: case DateN: case TimeN: case DateTime2N: case DateTimeOffsetN:
                len = Fixed ? Len : r.U8();
                if (len == 0) return null;
                break;
            default:
                if (Plp) return ReadPlp(r);
                if (Code is Text or NText or Image) { len = r.I32(); if (len == -1) return null; }
                else { len = r.U16(); if (len == 0xFFFF) return null; }
                var raw = r.Bytes(len);
                return IsText ? (IsUnicode ? Encoding.Unicode : Encoding.Latin1).GetString(raw) : raw;
        }
        var b = new TdsReader(r.Bytes(len));
        switch (Code)
        {
            case IntN: return len switch { 1 => (long)b.U8(), 2 => (long)(short)b.U16(), 4 => (long)b.I32(), _ => b.I64() };
            case BitN: return b.U8() != 0;
            case FltN: return len == 4 ? (double)BitConverter.ToSingle(b.Bytes(4)) : BitConverter.ToDouble(b.Bytes(8));
            case MoneyN: return len == 4 ? b.I32() / 10000m : (((long)b.I32() << 32) | b.U32()) / 10000m;
            case DateTimN:
                if (len == 4) { int dd = b.U16(), mins = b.U16(); return Base1900.AddDays(dd).AddMinutes(mins); }
                { int dd = b.I32(); uint t = b.U32(); return Base1900.AddDays(dd).AddTicks((long)Math.Round(t * (TimeSpan.TicksPerSecond / 300.0))); }
            case GuidN: return new Guid(b.Bytes(16));
            case DecimalN: case NumericN:
                {
                    bool pos = b.U8() == 1;
                    var mag = new BigInteger(b.Bytes(len - 1), isUnsigned: true);
                    decimal dv = mag < (BigInteger.One << 96) && Scale <= 28
                        ? new decimal((int)(uint)(mag & uint.MaxValue), (int)(uint)((mag >> 32) & uint.MaxValue), (int)(uint)(mag >> 64), false, Scale)
                        : (decimal)((double)mag / Math.Pow(10, Scale));
                    return pos ? dv : -dv;
                }
            case DateN: return DateTime.MinValue.AddDays(ReadUInt(b, 3));
            case TimeN: return new TimeSpan(ReadUInt(b, len) * (long)Math.Pow(10, 7 - Scale));
            case DateTime2N:
                {
                    long units = ReadUInt(b, len - 3);
                    return DateTime.MinValue.AddDays(ReadUInt(b, 3)).AddTicks(units * (long)Math.Pow(10, 7 - Scale));
                }
            default: // DATETIMEOFFSET: local time is UTC plus the offset
                {
                    long units = ReadUInt(b, len - 5);
                    var utc = DateTime.MinValue.AddDays(ReadUInt(b, 3)).AddTicks(units * (long)Math.Pow(10, 7 - Scale));
                    return utc.AddMinutes((short)b.U16());
                }
        }
    }

    static long ReadUInt(TdsReader b, int n) { long v = 0; for (int i = 0; i < n; i++) v |= (long)b.U8() << (8 * i); return v; }

    object ReadPlp(TdsReader r)
    {
        ulong total = r.U64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (uint chunk; (chunk = r.U32()) != 0;) ms.Write(r.Bytes((int)chunk));
        var raw = ms.ToArray();
        return IsText ? (IsUnicode ? Encoding.Unicode : Encoding.Latin1).GetString(raw) : raw;
    }

    /// <summary>Converts a value fetched from MariaDB to the .NET form this type expects.</summary>
    public object Coerce(object v)
    {
        if (v == null || v is DBNull) return null;
        var inv = CultureInfo.InvariantCulture;
        try
        {
            switch (Code)
            {
                case IntN: return Convert.ToInt64(v is string s ? decimal.Parse(s, inv) : v is byte[] a ? decimal.Parse(Encoding.UTF8.GetString(a), inv) : v, inv);
                case BitN: return ToBool(v is byte[] a2 ? Encoding.UTF8.GetString(a2) : v);
                case FltN: return Convert.ToDouble(v is byte[] a3 ? Encoding.UTF8.GetString(a3) : v, inv);
                case MoneyN: case DecimalN: case NumericN: return Convert.ToDecimal(v is byte[] a4 ? Encoding.UTF8.GetString(a4) : v, inv);
                case DateTimN: case DateN: case DateTime2N: case DateTimeOffsetN: return ToDate(v);
                case TimeN: return ToTime(v);
                case GuidN: return v is Guid ? v : Guid.Parse(ToText(v));
                default: return IsText ? ToText(v) : ToBytes(v);
            }
        }
        catch (FormatException) { throw new SqlError(245, $"Conversion failed when converting the value '{ToText(v)}' to the parameter's type."); }
    }
}
