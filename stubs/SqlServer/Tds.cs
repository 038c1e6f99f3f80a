// Part of the SQL Server stand-in: reads the TDS values SqlClient sends (RPC parameters, table-valued
// parameters) and writes the tokens it reads back (COLMETADATA, ROW, DONE, RETURNVALUE, ERROR, ...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>A TDS TYPE_INFO: type byte, length, precision/scale and, for a table type, its columns.</summary>
    class TdsType
    {
        public byte Id;
        public int MaxLen;
        public byte Precision, Scale;
        public List<TdsType> Columns;
        public bool Plp { get { return MaxLen == 0xFFFF && (Id == 0xE7 || Id == 0xEF || Id == 0xA5 || Id == 0xAD || Id == 0xA7 || Id == 0xAF); } }
    }

    class TdsReader
    {
        readonly byte[] b;
        public int Pos;
        public TdsReader(byte[] data, int pos) { b = data; Pos = pos; }
        public bool More { get { return Pos < b.Length; } }
        public byte Byte() { return b[Pos++]; }
        public ushort UShort() { Pos += 2; return BitConverter.ToUInt16(b, Pos - 2); }
        public int Int() { Pos += 4; return BitConverter.ToInt32(b, Pos - 4); }
        public long Long() { Pos += 8; return BitConverter.ToInt64(b, Pos - 8); }
        public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(b, Pos, r, 0, n); Pos += n; return r; }
        public string Chars(int n) { Pos += 2 * n; return Encoding.Unicode.GetString(b, Pos - 2 * n, 2 * n); }
        public string BVarChar() { return Chars(Byte()); }

        public TdsType Type()
        {
            var t = new TdsType { Id = Byte() };
            switch (t.Id)
            {
                case 0x30: t.MaxLen = 1; break;                 // fixed INT1, BIT, INT2, INT4, INT8, floats, datetimes, money
                case 0x32: t.MaxLen = 1; break;
                case 0x34: t.MaxLen = 2; break;
                case 0x38: case 0x3B: case 0x3A: case 0x7A: t.MaxLen = 4; break;
                case 0x7F: case 0x3E: case 0x3D: case 0x3C: t.MaxLen = 8; break;
                case 0x1F: break;
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: t.MaxLen = Byte(); break;
                case 0x6A: case 0x6C: t.MaxLen = Byte(); t.Precision = Byte(); t.Scale = Byte(); break;
                case 0x28: break;
                case 0x29: case 0x2A: case 0x2B: t.Scale = Byte(); break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: t.MaxLen = UShort(); Pos += 5; break;
                case 0xA5: case 0xAD: t.MaxLen = UShort(); break;
                case 0x23: case 0x63: t.MaxLen = Int(); Pos += 5; BVarTable(); break;
                case 0x22: t.MaxLen = Int(); BVarTable(); break;
                case 0xF1: if (Byte() != 0) { BVarChar(); BVarChar(); Chars(UShort()); } t.MaxLen = 0xFFFF; break;
                case 0xF3:
                    BVarChar(); BVarChar(); BVarChar();
                    int n = UShort();
                    t.Columns = new List<TdsType>();
                    if (n != 0xFFFF)
                        for (int i = 0; i < n; i++) { Int(); UShort(); t.Columns.Add(Type()); BVarChar(); }
                    for (byte tok = Byte(); tok != 0; tok = Byte())
                        Pos += tok == 0x10 ? 3 * UShort() : 2 * UShort();  // TVP_ORDER_UNIQUE / TVP_COLUMN_ORDERING
                    break;
                // Types not listed here throw, whereas SQL Server accepts them; examples are
                // sql_variant (0x62) and CLR user-defined types (0xF0).
                default: throw new NotSupportedException("TDS type 0x" + t.Id.ToString("X2") + " is not supported by this stand-in.");
            }
            return t;
        }

        void BVarTable() { int parts = Byte(); for (int i = 0; i < parts; i++) Chars(UShort()); }

        /// <summary>Reads one value of type t: null for NULL, a list of rows for a table-valued parameter.</summary>
        public object Value(TdsType t)
        {
            if (t.Id == 0xF3)
            {
                var rows = new List<object[]>();
                while (Byte() == 1)
                {
                    var row = new object[t.Columns.Count];
                    for (int i = 0; i < row.Length; i++) row[i] = Value(t.Columns[i]);
                    rows.Add(row);
                }
                return rows;
            }
            if (t.Plp || t.Id == 0xF1) return Decode(t, Plp());
            int len;
            switch (t.Id)
            {
                case 0x1F: return null;
                case 0x30: case 0x32: case 0x34: case 0x38: case 0x3B: case 0x3A: case 0x7A: case 0x7F: case 0x3E: case 0x3D: case 0x3C:
                    len = t.MaxLen; break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    len = UShort(); if (len == 0xFFFF) return null; break;
                case 0x22: case 0x23: case 0x63:
                    if (Byte() == 0) return null;
                    Pos += 24; len = Int(); break;
                default:
                    len = Byte(); if (len == 0) return null; break;
            }
            return Decode(t, Bytes(len));
        }

        byte[] Plp()
        {
            if (Long() == -1) return null;
            var ms = new MemoryStream();
            for (int n = Int(); n != 0; n = Int()) ms.Write(Bytes(n), 0, n);
            return ms.ToArray();
        }

        static object Decode(TdsType t, byte[] v)
        {
            if (v == null) return null;
            switch (t.Id)
            {
                case 0xE7: case 0xEF: case 0x63: case 0xF1: return Encoding.Unicode.GetString(v);
                // Non-Unicode text is read as ISO-8859-1 whatever collation came with it, since
                // Type skips the collation bytes. SQL Server uses the code page of that collation,
                // such as 1252, whose bytes 0x80 to 0x9F map to other characters.
                case 0xA7: case 0xAF: case 0x23: return Encoding.GetEncoding(28591).GetString(v);
                case 0xA5: case 0xAD: case 0x22: return v;
                case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                    return v.Length == 1 ? v[0] : v.Length == 2 ? BitConverter.ToInt16(v, 0) : v.Length == 4 ? BitConverter.ToInt32(v, 0) : (object)BitConverter.ToInt64(v, 0);
                case 0x32: case 0x68: return v[0] != 0;
                case 0x3B: case 0x3E: case 0x6D: return v.Length == 4 ? BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
                case 0x3C: case 0x7A: case 0x6E:
                    long m = v.Length == 4 ? BitConverter.ToInt32(v, 0) : ((long)BitConverter.ToInt32(v, 0) << 32) | BitConverter.ToUInt32(v, 4);
                    return m / 10000m;
                case 0x3D: case 0x3A: case 0x6F:
                    if (v.Length == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2));
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) / 0.3));
                case 0x24: return new Guid(v);
                case 0x6A: case 0x6C:
                    var mag = new byte[v.Length];
                    Array.Copy(v, 1, mag, 0, v.Length - 1);
                    var d = new BigInteger(mag);
                    return decimal.Parse((v[0] == 0 ? "-" : "") + d + "E-" + t.Scale, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                case 0x28: return Date(v, 0);
                case 0x29: return Time(v, v.Length, t.Scale);
                case 0x2A: return Date(v, v.Length - 3).Add(Time(v, v.Length - 3, t.Scale));
                case 0x2B: return Date(v, v.Length - 5).Add(Time(v, v.Length - 5, t.Scale));
            }
            return v;
        }

        static DateTime Date(byte[] v, int at) { return new DateTime(1, 1, 1).AddDays(v[at] | v[at + 1] << 8 | v[at + 2] << 16); }

        static TimeSpan Time(byte[] v, int len, int scale)
        {
            long n = 0;
            for (int i = len - 1; i >= 0; i--) n = n << 8 | v[i];
            for (int i = scale; i < 7; i++) n *= 10;
            return new TimeSpan(n);
        }
    }

    /// <summary>Builds a TDS response; Session.Send cuts it into packets.</summary>
    class TdsWriter
    {
        public readonly MemoryStream Buf = new MemoryStream();
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS

        public void Byte(int v) { Buf.WriteByte((byte)v); }
        public void UShort(int v) { Byte(v); Byte(v >> 8); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void Bytes(byte[] v) { Buf.Write(v, 0, v.Length); }
        public void BVarChar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        /// <summary>A token with a 2-byte length before its body.</summary>
        public void Token(int token, Action<TdsWriter> body)
        {
            var inner = new TdsWriter();
            body(inner);
            Byte(token);
            UShort((int)inner.Buf.Length);
            Bytes(inner.Buf.ToArray());
        }

        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            Token(0xE3, w => { w.Byte(type); w.Byte(newValue.Length); w.Bytes(newValue); w.Byte(oldValue.Length); w.Bytes(oldValue); });
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            Token(0xE3, w => { w.Byte(type); w.BVarChar(newValue); w.BVarChar(oldValue); });
        }

        public void Done(int token, int status, long count)
        {
            // CurCmd is always 0xC1 (SELECT) here, whereas SQL Server sends the token of the
            // statement that actually ran.
            Byte(token); UShort(status); UShort(0xC1); Long(count);
        }

        public void Error(int number, int cls, string message)
        {
            Token(0xAA, w => { w.Int(number); w.Byte(1); w.Byte(cls); w.UsVarChar(message); w.BVarChar("SQLSTANDIN"); w.BVarChar(""); w.Int(1); });
        }

        /// <summary>TYPE_INFO for a .NET value type as PostgreSQL hands it back.</summary>
        public void TypeInfo(Type t, int scale)
        {
            // Column types follow the .NET type of the value, not a declared type. Every date or
            // time goes out as datetime, every decimal as decimal(38, scale), and any other
            // unlisted type as nvarchar(max). SQL Server reports the column's declared type
            // instead.
            if (t == typeof(int) || t == typeof(short) || t == typeof(long) || t == typeof(byte)) { Byte(0x26); Byte(Size(t)); }
            else if (t == typeof(bool)) { Byte(0x68); Byte(1); }
            else if (t == typeof(DateTime)) { Byte(0x6F); Byte(8); }
            else if (t == typeof(decimal)) { Byte(0x6A); Byte(17); Byte(38); Byte(scale); }
            else if (t == typeof(double) || t == typeof(float)) { Byte(0x6D); Byte(Size(t)); }
            else if (t == typeof(Guid)) { Byte(0x24); Byte(16); }
            else if (t == typeof(byte[])) { Byte(0xA5); UShort(0xFFFF); }
            else { Byte(0xE7); UShort(0xFFFF); Bytes(Collation); }
        }

        static int Size(Type t) { return t == typeof(byte) ? 1 : t == typeof(short) ? 2 : t == typeof(long) || t == typeof(double) ? 8 : 4; }

        public void Value(Type t, int scale, object v)
        {
            if (v == DBNull.Value) v = null;
            if (t == typeof(byte[]) || !(t == typeof(int) || t == typeof(short) || t == typeof(long) || t == typeof(byte) || t == typeof(bool)
                || t == typeof(DateTime) || t == typeof(decimal) || t == typeof(double) || t == typeof(float) || t == typeof(Guid)))
            {
                if (v == null) { Long(-1); return; }
                byte[] data = v as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                Long(data.Length);
                if (data.Length > 0) { Int(data.Length); Bytes(data); }
                Int(0);
                return;
            }
            if (v == null) { Byte(0); return; }
            if (t == typeof(bool)) { Byte(1); Byte((bool)v ? 1 : 0); }
            else if (t == typeof(byte)) { Byte(1); Byte((byte)v); }
            else if (t == typeof(short)) { Byte(2); UShort((short)v); }
            else if (t == typeof(int)) { Byte(4); Int((int)v); }
            else if (t == typeof(long)) { Byte(8); Long((long)v); }
            else if (t == typeof(float)) { Byte(4); Bytes(BitConverter.GetBytes((float)v)); }
            else if (t == typeof(double)) { Byte(8); Bytes(BitConverter.GetBytes((double)v)); }
            else if (t == typeof(Guid)) { Byte(16); Bytes(((Guid)v).ToByteArray()); }
            else if (t == typeof(DateTime))
            {
                var d = (DateTime)v;
                var ticks = Math.Min((long)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3), 25919999);
                Byte(8); Int((d.Date - new DateTime(1900, 1, 1)).Days); Int((int)ticks);
            }
            else
            {
                decimal d = Math.Round((decimal)v, scale);
                var bits = decimal.GetBits(d);
                var mag = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                mag *= BigInteger.Pow(10, scale - ((bits[3] >> 16) & 0xFF));
                var bytes = new byte[16];
                Array.Copy(mag.ToByteArray(), bytes, Math.Min(16, mag.ToByteArray().Length));
                Byte(17); Byte(d < 0 ? 0 : 1); Bytes(bytes);
            }
        }
    }
}
