// Stands in for SQL Server: the TDS wire format (packets, tokens, type info and values) that
// System.Data.SqlClient speaks, enough for prelogin, login, batches, RPC and results.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    static class PacketType
    {
        public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, BulkLoad = 0x07,
            TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
    }

    static class Token
    {
        public const byte ColMetadata = 0x81, Row = 0xD1, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF,
            Error = 0xAA, Info = 0xAB, LoginAck = 0xAD, EnvChange = 0xE3, ReturnStatus = 0x79, ReturnValue = 0xAC;
    }

    /// <summary>Reads whole TDS messages from the socket and writes replies split into packets.</summary>
    class TdsStream
    {
        readonly Stream _s;
        public int PacketSize = 4096;
        public TdsStream(Stream s) { _s = s; }

        void ReadExact(byte[] b, int off, int n)
        {
            while (n > 0)
            {
                int r = _s.Read(b, off, n);
                if (r <= 0) throw new EndOfStreamException();
                off += r; n -= r;
            }
        }

        /// <summary>Reads one message (all its packets); returns its type and body.</summary>
        public bool ResetConnection;

        public byte ReadMessage(out byte[] body)
        {
            ResetConnection = false;
            var ms = new MemoryStream();
            var head = new byte[8];
            byte type;
            while (true)
            {
                ReadExact(head, 0, 8);
                type = head[0];
                int len = (head[2] << 8) | head[3];
                var b = new byte[len - 8];
                ReadExact(b, 0, b.Length);
                ms.Write(b, 0, b.Length);
                if ((head[1] & 0x18) != 0) ResetConnection = true;
                if ((head[1] & 0x01) != 0) break;
            }
            body = ms.ToArray();
            return type;
        }

        public void WriteMessage(byte type, byte[] body)
        {
            int max = PacketSize - 8, off = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, body.Length - off);
                bool last = off + n >= body.Length;
                var p = new byte[n + 8];
                p[0] = type; p[1] = (byte)(last ? 1 : 0);
                p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
                p[6] = id++;
                Buffer.BlockCopy(body, off, p, 8, n);
                _s.Write(p, 0, p.Length);
                off += n;
            } while (off < body.Length);
            _s.Flush();
        }
    }

    /// <summary>Little-endian reader over a message body.</summary>
    class TdsReader
    {
        public readonly byte[] B;
        public int Pos;
        public TdsReader(byte[] b, int pos = 0) { B = b; Pos = pos; }
        public bool Eof => Pos >= B.Length;
        public byte U8() => B[Pos++];
        public ushort U16() { var v = BitConverter.ToUInt16(B, Pos); Pos += 2; return v; }
        public int I32() { var v = BitConverter.ToInt32(B, Pos); Pos += 4; return v; }
        public uint U32() { var v = BitConverter.ToUInt32(B, Pos); Pos += 4; return v; }
        public long I64() { var v = BitConverter.ToInt64(B, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var r = new byte[n]; Buffer.BlockCopy(B, Pos, r, 0, n); Pos += n; return r; }
        public string Unicode(int chars) { var s = Encoding.Unicode.GetString(B, Pos, chars * 2); Pos += chars * 2; return s; }
        public string BVarChar() => Unicode(U8());
        public string UsVarChar() => Unicode(U16());
        public void SkipAllHeaders() { int total = BitConverter.ToInt32(B, Pos); Pos += total; }
    }

    /// <summary>Builds a reply body token by token.</summary>
    class TdsWriter
    {
        readonly MemoryStream _m = new MemoryStream();
        public void U8(int v) => _m.WriteByte((byte)v);
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void I32(int v) => Raw(BitConverter.GetBytes(v));
        public void U32(uint v) => Raw(BitConverter.GetBytes(v));
        public void I64(long v) => Raw(BitConverter.GetBytes(v));
        public void Raw(byte[] b) => _m.Write(b, 0, b.Length);
        public void Unicode(string s) => Raw(Encoding.Unicode.GetBytes(s));
        public void BVarChar(string s) { s = s ?? ""; U8(s.Length); Unicode(s); }
        public void UsVarChar(string s) { s = s ?? ""; U16(s.Length); Unicode(s); }
        public int Length => (int)_m.Length;
        public byte[] ToArray() => _m.ToArray();

        public void Done(byte token, int status, int curCmd, long count)
        {
            U8(token); U16(status); U16(curCmd); I64(count);
        }

        public void Error(SqlError e, string server)
        {
            var w = new TdsWriter();
            w.I32(e.Number); w.U8(e.State); w.U8(e.Class);
            w.UsVarChar(e.Message); w.BVarChar(server); w.BVarChar(e.Proc ?? ""); w.I32(e.Line);
            var b = w.ToArray();
            U8(e.Class > 10 ? Token.Error : Token.Info); U16(b.Length); Raw(b);
        }

        public void EnvChange(int type, byte[] newVal, byte[] oldVal)
        {
            U8(Token.EnvChange); U16(3 + newVal.Length + oldVal.Length); U8(type);
            U8(newVal.Length); Raw(newVal); U8(oldVal.Length); Raw(oldVal);
        }

        public void EnvChange(int type, string newVal, string oldVal)
        {
            var n = Encoding.Unicode.GetBytes(newVal); var o = Encoding.Unicode.GetBytes(oldVal);
            U8(Token.EnvChange); U16(3 + n.Length + o.Length); U8(type);
            U8(newVal.Length); Raw(n); U8(oldVal.Length); Raw(o);
        }
    }

    /// <summary>A T-SQL error the way SqlClient raises it (number, state, class, message).</summary>
    class SqlError : Exception
    {
        public int Number; public byte State = 1; public byte Class = 16; public string Proc; public int Line = 1;
        public SqlError(int number, string message) : base(message) { Number = number; }
    }

    /// <summary>
    /// A TDS column / parameter type: what goes in TYPE_INFO and how a value is laid out. Results
    /// use nullable types only (INTN, BITN, FLTN, DECIMALN, MONEYN, DATETIMN, GUID, NVARCHAR(MAX),
    /// VARBINARY(MAX)).
    /// </summary>
    class TdsType
    {
        public byte Type; public int Len; public byte Prec, Scale; public byte[] Collation;
        /// <summary>Chinese_PRC_CI_AS (LCID 0x0804, code page 936), as a store's server for this suite has.</summary>
        public static readonly byte[] DefaultCollation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };

        static TdsType() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }

        /// <summary>The code page of a collation: that of its LCID's culture (cultures and encodings are cached by the framework).</summary>
        Encoding CodePage() { var c = Collation ?? DefaultCollation; return Encoding.GetEncoding(System.Globalization.CultureInfo.GetCultureInfo(c[0] | c[1] << 8 | (c[2] & 0x0F) << 16).TextInfo.ANSICodePage); }

        public static TdsType For(SqlType t)
        {
            switch (t.Kind)
            {
                case K.Int: return new TdsType { Type = 0x26, Len = 4 };
                case K.BigInt: return new TdsType { Type = 0x26, Len = 8 };
                case K.SmallInt: return new TdsType { Type = 0x26, Len = 2 };
                case K.TinyInt: return new TdsType { Type = 0x26, Len = 1 };
                case K.Bit: return new TdsType { Type = 0x68, Len = 1 };
                case K.Float: return new TdsType { Type = 0x6D, Len = 8 };
                case K.Decimal: return new TdsType { Type = 0x6A, Len = 17, Prec = (byte)Math.Max(1, Math.Min(38, t.Prec)), Scale = (byte)Math.Max(0, t.Scale) };
                case K.Money: return new TdsType { Type = 0x6E, Len = 8 };
                case K.DateTime: return new TdsType { Type = 0x6F, Len = 8 };
                case K.Guid: return new TdsType { Type = 0x24, Len = 16 };
                case K.Binary: return new TdsType { Type = 0xA5, Len = 0xFFFF };
                default: return new TdsType { Type = 0xE7, Len = 0xFFFF, Collation = DefaultCollation };
            }
        }

        bool Plp => (Type == 0xE7 || Type == 0xA7 || Type == 0xA5 || Type == 0xEF || Type == 0xAF || Type == 0xAD) && Len == 0xFFFF;
        bool UShortLen => Type == 0xE7 || Type == 0xA7 || Type == 0xA5 || Type == 0xEF || Type == 0xAF || Type == 0xAD;
        bool HasCollation => Type == 0xE7 || Type == 0xA7 || Type == 0xEF || Type == 0xAF || Type == 0x63 || Type == 0x23;

        /// <summary>The T-SQL type a received TYPE_INFO stands for.</summary>
        public SqlType ToSqlType()
        {
            switch (Type)
            {
                case 0x26: case 0x38: case 0x7F: case 0x34: case 0x30:
                    int l = Type == 0x26 ? Len : Type == 0x38 ? 4 : Type == 0x7F ? 8 : Type == 0x34 ? 2 : 1;
                    return new SqlType(l == 8 ? K.BigInt : l == 2 ? K.SmallInt : l == 1 ? K.TinyInt : K.Int);
                case 0x68: case 0x32: return new SqlType(K.Bit);
                case 0x6D: case 0x3E: case 0x3B: return new SqlType(K.Float);
                case 0x6A: case 0x6C: return new SqlType(K.Decimal) { Prec = Prec, Scale = Scale };
                case 0x6E: case 0x3C: case 0x7A: return new SqlType(K.Money);
                case 0x6F: case 0x3D: case 0x3A: case 0x28: case 0x2A: case 0x2B: return new SqlType(K.DateTime);
                case 0x24: return new SqlType(K.Guid);
                case 0xA5: case 0xAD: case 0x22: return new SqlType(K.Binary);
                default: return new SqlType(K.String) { Len = -1 };
            }
        }

        public static TdsType ReadInfo(TdsReader r)
        {
            var t = new TdsType { Type = r.U8() };
            switch (t.Type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: t.Len = r.U8(); break;
                case 0x6A: case 0x6C: t.Len = r.U8(); t.Prec = r.U8(); t.Scale = r.U8(); break;
                case 0x28: break;
                case 0x29: case 0x2A: case 0x2B: t.Scale = r.U8(); break;
                case 0xE7: case 0xA7: case 0xEF: case 0xAF: t.Len = r.U16(); t.Collation = r.Bytes(5); break;
                case 0xA5: case 0xAD: t.Len = r.U16(); break;
                case 0x63: case 0x23: t.Len = r.I32(); t.Collation = r.Bytes(5); break;
                case 0x22: t.Len = r.I32(); break;
                case 0x30: case 0x32: case 0x34: case 0x38: case 0x3A: case 0x3B: case 0x3C: case 0x3D: case 0x3E: case 0x7A: case 0x7F: break;
                default: throw new SqlError(8016, "The stand-in does not take parameters of TDS type 0x" + t.Type.ToString("X2") + ".");
            }
            return t;
        }

        /// <summary>Reads a value as .NET object (long, double, decimal, DateTime, string, byte[], Guid) or null.</summary>
        public object ReadValue(TdsReader r)
        {
            switch (Type)
            {
                case 0x30: return (long)r.U8();
                case 0x32: return r.U8() != 0;
                case 0x34: return (long)(short)r.U16();
                case 0x38: return (long)r.I32();
                case 0x7F: return r.I64();
                case 0x3B: return (double)BitConverter.ToSingle(r.Bytes(4), 0);
                case 0x3E: return BitConverter.ToDouble(r.Bytes(8), 0);
                case 0x3C: return ReadMoney(r, 8);
                case 0x7A: return ReadMoney(r, 4);
                case 0x3D: return ReadDateTime(r, 8);
                case 0x3A: return ReadDateTime(r, 4);
            }
            if (Plp)
            {
                ulong total = BitConverter.ToUInt64(r.Bytes(8), 0);
                if (total == ulong.MaxValue) return null;
                var ms = new MemoryStream();
                while (true) { int n = r.I32(); if (n == 0) break; ms.Write(r.Bytes(n), 0, n); }
                return BytesToValue(ms.ToArray());
            }
            if (UShortLen)
            {
                int n = r.U16(); if (n == 0xFFFF) return null;
                return BytesToValue(r.Bytes(n));
            }
            if (Type == 0x63 || Type == 0x23 || Type == 0x22)
            {
                int n = r.I32(); if (n == -1) return null;
                return BytesToValue(r.Bytes(n));
            }
            int len = r.U8();
            if (len == 0) return null;
            switch (Type)
            {
                case 0x26: return len == 1 ? r.U8() : len == 2 ? (short)r.U16() : len == 4 ? r.I32() : r.I64();
                case 0x68: return r.U8() != 0;
                case 0x6D: return len == 4 ? (double)BitConverter.ToSingle(r.Bytes(4), 0) : BitConverter.ToDouble(r.Bytes(8), 0);
                case 0x6E: return ReadMoney(r, len);
                case 0x6F: return ReadDateTime(r, len);
                case 0x24: return new Guid(r.Bytes(16));
                case 0x6A: case 0x6C:
                    {
                        bool pos = r.U8() == 1;
                        var mant = new System.Numerics.BigInteger(r.Bytes(len - 1), isUnsigned: true);
                        decimal d = (decimal)mant;
                        for (int i = 0; i < Scale; i++) d /= 10;
                        return pos ? d : -d;
                    }
                case 0x28: { var b = r.Bytes(3); return new DateTime(1, 1, 1).AddDays(b[0] | b[1] << 8 | b[2] << 16); }
                case 0x2A:
                    {
                        int tl = len - 3; var tb = r.Bytes(tl); var db = r.Bytes(3);
                        long ticks = 0; for (int i = tl - 1; i >= 0; i--) ticks = ticks * 256 + tb[i];
                        for (int i = Scale; i < 7; i++) ticks *= 10;
                        return new DateTime(1, 1, 1).AddDays(db[0] | db[1] << 8 | db[2] << 16).AddTicks(ticks);
                    }
                default: throw new SqlError(8016, "The stand-in does not read values of TDS type 0x" + Type.ToString("X2") + ".");
            }
        }

        object BytesToValue(byte[] b)
        {
            if (Type == 0xE7 || Type == 0xEF || Type == 0x63) return Encoding.Unicode.GetString(b);
            if (Type == 0xA7 || Type == 0xAF || Type == 0x23) return CodePage().GetString(b);
            return b;
        }

        static decimal ReadMoney(TdsReader r, int len)
        {
            long v = len == 4 ? r.I32() : ((long)r.I32() << 32) | r.U32();
            return v / 10000m;
        }

        static DateTime ReadDateTime(TdsReader r, int len)
        {
            if (len == 4) { int days = r.U16(), mins = r.U16(); return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(mins); }
            int d = r.I32(); uint t = r.U32();
            return new DateTime(1900, 1, 1).AddDays(d).AddMilliseconds(Math.Round(t * 10 / 3.0));
        }

        public void WriteInfo(TdsWriter w)
        {
            w.U8(Type);
            switch (Type)
            {
                case 0x6A: case 0x6C: w.U8(Len); w.U8(Prec); w.U8(Scale); break;
                case 0xE7: case 0xA7: case 0xEF: case 0xAF: w.U16(Len); w.Raw(Collation ?? DefaultCollation); break;
                case 0xA5: case 0xAD: w.U16(Len); break;
                case 0x29: case 0x2A: case 0x2B: w.U8(Scale); break;
                case 0x28: break;
                default: w.U8(Len); break;
            }
        }

        /// <summary>Writes a value (already converted by Values.ToClr) in this type's layout.</summary>
        public void WriteValue(TdsWriter w, object v)
        {
            if (Plp)
            {
                if (v == null) { w.I64(-1); return; }
                byte[] b = v as byte[] ?? (Type == 0xA7 || Type == 0xAF ? CodePage().GetBytes(v.ToString()) : Encoding.Unicode.GetBytes(v.ToString()));
                w.I64(b.Length);
                if (b.Length > 0) { w.I32(b.Length); w.Raw(b); }
                w.I32(0);
                return;
            }
            if (UShortLen)
            {
                if (v == null) { w.U16(0xFFFF); return; }
                byte[] b = v as byte[] ?? (Type == 0xA7 || Type == 0xAF ? CodePage().GetBytes(v.ToString()) : Encoding.Unicode.GetBytes(v.ToString()));
                if (b.Length > Len) Array.Resize(ref b, Len);
                w.U16(b.Length); w.Raw(b);
                return;
            }
            if (v == null) { w.U8(0); return; }
            switch (Type)
            {
                case 0x26:
                    {
                        long l = Convert.ToInt64(v);
                        w.U8(Len);
                        if (Len == 1) w.U8((int)l); else if (Len == 2) w.U16((int)l); else if (Len == 4) w.I32((int)l); else w.I64(l);
                        break;
                    }
                case 0x68: w.U8(1); w.U8(Convert.ToBoolean(v) ? 1 : 0); break;
                case 0x6D:
                    if (Len == 4) { w.U8(4); w.Raw(BitConverter.GetBytes((float)Convert.ToDouble(v))); }
                    else { w.U8(8); w.Raw(BitConverter.GetBytes(Convert.ToDouble(v))); }
                    break;
                case 0x6E:
                    {
                        long m = (long)Math.Round(Convert.ToDecimal(v) * 10000m);
                        if (Len == 4) { w.U8(4); w.I32((int)m); } else { w.U8(8); w.I32((int)(m >> 32)); w.U32((uint)m); }
                        break;
                    }
                case 0x6F:
                    {
                        var d = (DateTime)v;
                        if (Len == 4)
                        {
                            w.U8(4); w.U16((int)(d.Date - new DateTime(1900, 1, 1)).TotalDays); w.U16((int)d.TimeOfDay.TotalMinutes);
                        }
                        else
                        {
                            w.U8(8);
                            w.I32((int)(d.Date - new DateTime(1900, 1, 1)).TotalDays);
                            w.U32((uint)Math.Round(d.TimeOfDay.Ticks / 10000.0 * 0.3));
                        }
                        break;
                    }
                case 0x24: w.U8(16); w.Raw(((Guid)v).ToByteArray()); break;
                case 0x6A: case 0x6C:
                    {
                        decimal d = Math.Round(Convert.ToDecimal(v), Scale, MidpointRounding.AwayFromZero);
                        var mant = new System.Numerics.BigInteger(Math.Abs(d) * Pow10(Scale));
                        var mb = mant.ToByteArray();
                        var b = new byte[16]; Buffer.BlockCopy(mb, 0, b, 0, Math.Min(16, mb.Length));
                        w.U8(17); w.U8(d < 0 ? 0 : 1); w.Raw(b);
                        break;
                    }
                case 0x28:
                    {
                        int days = (int)(((DateTime)v).Date - new DateTime(1, 1, 1)).TotalDays;
                        w.U8(3); w.U8(days); w.U8(days >> 8); w.U8(days >> 16); break;
                    }
                case 0x2A:
                    {
                        var d = (DateTime)v; int days = (int)(d.Date - new DateTime(1, 1, 1)).TotalDays;
                        long ticks = d.TimeOfDay.Ticks; for (int i = Scale; i < 7; i++) ticks /= 10;
                        int tl = Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
                        w.U8(tl + 3); for (int i = 0; i < tl; i++) { w.U8((int)(ticks & 0xFF)); ticks >>= 8; }
                        w.U8(days); w.U8(days >> 8); w.U8(days >> 16); break;
                    }
                default: throw new SqlError(8016, "The stand-in does not write values of TDS type 0x" + Type.ToString("X2") + ".");
            }
        }

        static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }
    }
}
