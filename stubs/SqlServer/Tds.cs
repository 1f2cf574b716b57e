/*
 * Writes one response's TDS tokens into memory and cuts them into packets, and parses request
 * payloads into stored values; it covers only part of what SQL Server sends and accepts.
 */
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

// TDS tokens written back to the client, collected for one request and then cut into packets
sealed class TdsOut
{
    /// <summary>
    /// Every character column is described with this one fixed collation, whereas SQL Server
    /// reports each column's own collation.
    /// </summary>
    public static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 }; // Chinese_PRC_CI_AS
    public const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
    public readonly MemoryStream M = new();
    readonly BinaryWriter W;
    long doneEnd = -1;
    public bool Errors;

    public TdsOut() { W = new BinaryWriter(M); }

    void BVar(string s) { W.Write((byte)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }
    void UsVar(string s) { W.Write((ushort)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }

    // a token with a ushort length prefix
    void Sized(byte token, Action body)
    {
        W.Write(token);
        long at = M.Position;
        W.Write((ushort)0);
        body();
        long end = M.Position;
        M.Position = at; W.Write((ushort)(end - at - 2)); M.Position = end;
    }

    public void Env(byte type, string nv, string ov) => Sized(0xE3, () => { W.Write(type); BVar(nv); BVar(ov); });
    public void Env(byte type, byte[] nv, byte[] ov) => Sized(0xE3, () => { W.Write(type); W.Write((byte)nv.Length); W.Write(nv); W.Write((byte)ov.Length); W.Write(ov); });

    public void LoginAck(uint tdsVersion) => Sized(0xAD, () =>
    {
        W.Write((byte)1);
        W.Write(new[] { (byte)(tdsVersion >> 24), (byte)(tdsVersion >> 16), (byte)(tdsVersion >> 8), (byte)tdsVersion });
        BVar("Microsoft SQL Server");
        W.Write(new byte[] { 16, 0, 0x10, 0x00 });
    });

    public void Msg(bool error, int num, int state, int cls, string msg, string proc = "", int line = 1)
    {
        if (error) Errors = true;
        Sized(error ? (byte)0xAA : (byte)0xAB, () =>
        {
            // The server name in every message is the fixed text STANDIN, where SQL Server sends
            // its own name.
            W.Write(num); W.Write((byte)state); W.Write((byte)cls); UsVar(msg); BVar("STANDIN"); BVar(proc ?? ""); W.Write(line);
        });
    }

    public void Done(byte token, ushort status, ushort cmd, long count)
    {
        W.Write(token); W.Write(status); W.Write(cmd); W.Write(count);
        doneEnd = token == DONE ? M.Position : -1;
    }

    // the last token of a batch's answer: a DONE without DONE_MORE
    public void FinishBatch()
    {
        if (doneEnd == M.Position) { M.Position = doneEnd - 12; W.Write((ushort)(ReadStatus() & ~1 | (Errors ? 2 : 0))); M.Position = doneEnd; }
        else Done(DONE, (ushort)(Errors ? 2 : 0), 0, 0);
    }

    ushort ReadStatus() { var b = M.GetBuffer(); return (ushort)(b[M.Position] | b[M.Position + 1] << 8); }

    public void ReturnStatus(int v) { W.Write((byte)0x79); W.Write(v); }

    public void ReturnValue(int ord, string name, SqlType t, object v)
    {
        W.Write((byte)0xAC); W.Write((ushort)ord); BVar(name); W.Write((byte)1); W.Write(0u); W.Write((ushort)1);
        TypeInfo(t); Val(t, v);
    }

    public void ColMeta(List<Col> cols)
    {
        W.Write((byte)0x81); W.Write((ushort)cols.Count);
        foreach (var c in cols)
        {
            W.Write(0u);
            W.Write((ushort)(1 | 0x08 | (c.Ident ? 0x10 : 0)));
            TypeInfo(c.Type); BVar(c.Name ?? "");
        }
    }

    public void Row(List<Col> cols, object[] vals)
    {
        W.Write((byte)0xD1);
        for (int i = 0; i < cols.Count; i++) Val(cols[i].Type, vals[i]);
    }

    static bool Plp(SqlType t) => t.Len < 0 || t.Kind == TypeKind.Str && t.Len > 4000 || t.Kind == TypeKind.Bin && t.Len > 8000;

    void TypeInfo(SqlType t)
    {
        switch (t.Kind)
        {
            case TypeKind.Bit: W.Write((byte)0x68); W.Write((byte)1); break;
            case TypeKind.TinyInt: W.Write((byte)0x26); W.Write((byte)1); break;
            case TypeKind.SmallInt: W.Write((byte)0x26); W.Write((byte)2); break;
            case TypeKind.BigInt: W.Write((byte)0x26); W.Write((byte)8); break;
            case TypeKind.Dec: W.Write((byte)0x6A); W.Write((byte)17); W.Write((byte)(t.Precision == 0 ? 18 : t.Precision)); W.Write((byte)t.Scale); break;
            case TypeKind.Float: W.Write((byte)0x6D); W.Write((byte)8); break;
            // Every date kind leaves in this one 8-byte form, whereas SQL Server sends date-only
            // and higher-precision types in their own forms.
            case TypeKind.Date: W.Write((byte)0x6F); W.Write((byte)8); break;
            case TypeKind.Str: W.Write((byte)0xE7); W.Write(Plp(t) ? (ushort)0xFFFF : (ushort)(Math.Max(1, t.Len) * 2)); W.Write(Collation); break;
            case TypeKind.Bin: W.Write((byte)0xA5); W.Write(Plp(t) ? (ushort)0xFFFF : (ushort)Math.Max(1, t.Len)); break;
            default: W.Write((byte)0x26); W.Write((byte)4); break;
        }
    }

    void Val(SqlType t, object v)
    {
        v = Values.NullIfDbNull(v);
        if (t.Kind is TypeKind.Str or TypeKind.Bin)
        {
            byte[] b = v == null ? null : t.Kind == TypeKind.Str ? Encoding.Unicode.GetBytes(Values.Str(v)) : v as byte[] ?? Encoding.Unicode.GetBytes(Values.Str(v));
            if (!Plp(t)) { W.Write(b == null ? (ushort)0xFFFF : (ushort)b.Length); if (b != null) W.Write(b); return; }
            if (b == null) { W.Write(ulong.MaxValue); return; }
            W.Write((ulong)b.Length);
            if (b.Length > 0) { W.Write(b.Length); W.Write(b); }
            W.Write(0);
            return;
        }
        if (v == null) { W.Write((byte)0); return; }
        switch (t.Kind)
        {
            case TypeKind.Bit: W.Write((byte)1); W.Write((byte)(Values.To(v, SqlType.Bit) is 1L ? 1 : 0)); break;
            case TypeKind.TinyInt: W.Write((byte)1); W.Write((byte)Values.Lng(Values.To(v, t))); break;
            case TypeKind.SmallInt: W.Write((byte)2); W.Write((short)Values.Lng(Values.To(v, t))); break;
            case TypeKind.BigInt: W.Write((byte)8); W.Write(Values.Lng(Values.To(v, t))); break;
            case TypeKind.Float: W.Write((byte)8); W.Write(Values.Dbl(v)); break;
            case TypeKind.Dec:
                decimal m = Math.Round(Values.Dec(v), t.Scale, MidpointRounding.AwayFromZero);
                var mant = (BigInteger)(Math.Abs(m) * (decimal)Math.Pow(10, t.Scale));
                var bytes = new byte[16];
                mant.TryWriteBytes(bytes, out _, true);
                W.Write((byte)17); W.Write((byte)(m < 0 ? 0 : 1)); W.Write(bytes);
                break;
            case TypeKind.Date:
                var d = DateTime.ParseExact(Values.DateText(v), Values.DateFormat, Values.Invariant);
                int days = (d.Date - new DateTime(1900, 1, 1)).Days;
                long ticks = (long)Math.Round(d.TimeOfDay.Ticks / 10000.0 * 0.3);
                if (ticks >= 25920000) { days++; ticks = 0; }
                W.Write((byte)8); W.Write(days); W.Write((uint)ticks);
                break;
            default:
                long l = Values.Lng(Values.To(v, SqlType.Int));
                if (l < int.MinValue || l > int.MaxValue) throw new SqlErr(8115, "Arithmetic overflow error converting expression to data type int.");
                W.Write((byte)4); W.Write((int)l); break;
        }
    }

    public void Send(Stream s, byte type, int size)
    {
        var b = M.ToArray();
        int off = 0; byte id = 1;
        do
        {
            int n = Math.Min(size - 8, b.Length - off);
            // The SPID field is fixed, so every packet names the same session, unlike SQL Server,
            // which sends the connection's own SPID.
            var h = new byte[] { type, (byte)(off + n >= b.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 51, id++, 0 };
            s.Write(h); s.Write(b, off, n);
            off += n;
        } while (off < b.Length);
        s.Flush();
    }
}

// reads a request's payload
sealed class TdsReader
{
    public byte[] Buf; public int Pos;
    public TdsReader(byte[] b, int p = 0) { Buf = b; Pos = p; }
    public bool More => Pos < Buf.Length;
    public byte U8() => Buf[Pos++];
    public ushort U16() { Pos += 2; return BitConverter.ToUInt16(Buf, Pos - 2); }
    public int I32() { Pos += 4; return BitConverter.ToInt32(Buf, Pos - 4); }
    public long I64() { Pos += 8; return BitConverter.ToInt64(Buf, Pos - 8); }
    public byte[] Bytes(int n) { var r = Buf.AsSpan(Pos, n).ToArray(); Pos += n; return r; }
    public string Chars(int n) { Pos += n * 2; return Encoding.Unicode.GetString(Buf, Pos - n * 2, n * 2); }
    public string BVar() => Chars(U8());
    public void SkipAllHeaders() { if (Buf.Length >= 4) Pos = Math.Max(Pos, BitConverter.ToInt32(Buf, 0)); }

    // TYPE_INFO of an RPC parameter or a bulk-load column
    public TdsTypeInfo TypeInfo(bool meta)
    {
        var t = new TdsTypeInfo { Type = U8() };
        switch (t.Type)
        {
            case 0x30: case 0x32: t.Len = 1; break;
            case 0x34: t.Len = 2; break;
            case 0x38: case 0x3B: case 0x3A: case 0x7A: t.Len = 4; break;
            case 0x7F: case 0x3E: case 0x3D: case 0x3C: t.Len = 8; break;
            case 0x1F: t.Len = 0; break;
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: t.Var = true; t.Len = U8(); break;
            case 0x6A: case 0x6C: case 0x37: case 0x3F: t.Var = true; t.Len = U8(); t.Prec = U8(); t.Scale = U8(); break;
            case 0x28: t.Var = true; break;
            case 0x29: case 0x2A: case 0x2B: t.Var = true; t.Scale = U8(); break;
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: t.Len = U16(); t.Coll = Bytes(5); break;
            case 0xA5: case 0xAD: t.Len = U16(); break;
            case 0x23: case 0x63: case 0x22:
                t.Len = I32();
                if (t.Type != 0x22) t.Coll = Bytes(5);
                if (meta) { int parts = U8(); for (int i = 0; i < parts; i++) Chars(U16()); }
                break;
            // A type code not listed here ends the request with error 8009 in this stub, whereas
            // SQL Server reads every type the protocol defines.
            default: throw new SqlErr(8009, $"The incoming tabular data stream (TDS) type 0x{t.Type:X2} is not supported by the stand-in.");
        }
        return t;
    }

    byte[] Plp()
    {
        ulong total = (ulong)I64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int n; (n = I32()) != 0;) ms.Write(Bytes(n));
        return ms.ToArray();
    }

    // a value in the stand-in's storage form
    public object Value(TdsTypeInfo t)
    {
        byte[] raw;
        switch (t.Type)
        {
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                if (t.Len == 0xFFFF) raw = Plp();
                else { int n = U16(); raw = n == 0xFFFF ? null : Bytes(n); }
                break;
            case 0x23: case 0x63: case 0x22:
                int tp = U8();
                if (tp == 0) return null;
                Pos += tp + 8; raw = Bytes(I32());
                break;
            default:
                int len = t.Var ? U8() : t.Len;
                if (t.Var && len == 0) return null;
                raw = Bytes(len);
                break;
        }
        if (raw == null) return null;
        switch (t.Type)
        {
            case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(raw);
            case 0xA7: case 0xAF: case 0x23: return Enc(t.Coll).GetString(raw);
            case 0xA5: case 0xAD: case 0x22: return raw;
            case 0x30: return (long)raw[0];
            case 0x32: case 0x68: return raw[0] != 0 ? 1L : 0L;
            case 0x34: case 0x38: case 0x7F: case 0x26:
                return raw.Length switch { 1 => (long)raw[0], 2 => BitConverter.ToInt16(raw), 4 => BitConverter.ToInt32(raw), _ => BitConverter.ToInt64(raw) };
            case 0x3B: case 0x3E: case 0x6D: return raw.Length == 4 ? BitConverter.ToSingle(raw) : BitConverter.ToDouble(raw);
            case 0x3C: case 0x7A: case 0x6E:
                long money = raw.Length == 4 ? BitConverter.ToInt32(raw) : (long)BitConverter.ToUInt32(raw, 0) << 32 | BitConverter.ToUInt32(raw, 4);
                // Money here, and decimal below, become double, so digits past a double's
                // precision are lost, where SQL Server keeps them exact.
                return money / 10000.0;
            case 0x6A: case 0x6C: case 0x37: case 0x3F:
                var mant = new BigInteger(raw.AsSpan(1), true);
                return (double)((decimal)mant / (decimal)Math.Pow(10, t.Scale)) * (raw[0] == 0 ? -1 : 1);
            case 0x3D: case 0x3A: case 0x6F:
                var d = raw.Length == 4
                    ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(raw)).AddMinutes(BitConverter.ToUInt16(raw, 2))
                    : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(raw)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(raw, 4) / 0.3));
                return d.ToString(Values.DateFormat, Values.Invariant);
            case 0x28: case 0x2A: case 0x2B:
                // For the type with a trailing two-byte field, those bytes are skipped and never
                // applied to the value.
                int dl = t.Type == 0x28 ? 0 : raw.Length - 3 - (t.Type == 0x2B ? 2 : 0);
                long tt = 0;
                for (int i = dl - 1; i >= 0; i--) tt = tt << 8 | raw[i];
                int dd = raw[dl] | raw[dl + 1] << 8 | raw[dl + 2] << 16;
                return new DateTime(1, 1, 1).AddDays(dd).AddTicks(tt * (long)Math.Pow(10, 7 - t.Scale)).ToString(Values.DateFormat, Values.Invariant);
            case 0x24: return new Guid(raw).ToString().ToUpperInvariant();
        }
        // A type that TypeInfo reads but that has no case above gives null here, even though its
        // bytes were consumed.
        return null;
    }

    public static Encoding Enc(byte[] coll)
    {
        int lcid = coll == null ? 0 : coll[0] | coll[1] << 8 | (coll[2] & 0x0F) << 16;
        return lcid switch { 0x0804 or 0x1004 => Encoding.GetEncoding(936), 0x0404 or 0x0C04 => Encoding.GetEncoding(950), _ => Encoding.GetEncoding(1252) };
    }
}

sealed class TdsTypeInfo { public byte Type, Prec, Scale; public int Len; public bool Var; public byte[] Coll; }
