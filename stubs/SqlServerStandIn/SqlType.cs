// Stands in for SQL Server: T-SQL data types, how they are kept in SQLite and how values are
// converted between them (CAST / CONVERT, variable assignment, result columns).
using System;
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    enum K { Int, BigInt, SmallInt, TinyInt, Bit, Float, Decimal, Money, DateTime, String, Binary, Guid }

    class SqlType
    {
        public K Kind; public int Len = -1; public int Prec = 18, Scale; public bool Fixed; public bool Timestamp;
        public SqlType(K k) { Kind = k; }
        public bool IsNumeric => Kind <= K.Money;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        public string Name;

        public static SqlType FromName(string name, int? p1 = null, int? p2 = null)
        {
            var t = Make(name, p1, p2);
            t.Name = name.ToLowerInvariant();
            return t;
        }

        static SqlType Make(string name, int? p1, int? p2)
        {
            switch (name.ToLowerInvariant())
            {
                case "int": case "integer": return new SqlType(K.Int);
                case "bigint": return new SqlType(K.BigInt);
                case "smallint": return new SqlType(K.SmallInt);
                case "tinyint": return new SqlType(K.TinyInt);
                case "bit": return new SqlType(K.Bit);
                case "float": case "real": return new SqlType(K.Float);
                case "decimal": case "numeric": case "dec": return new SqlType(K.Decimal) { Prec = p1 ?? 18, Scale = p2 ?? 0 };
                case "money": case "smallmoney": return new SqlType(K.Money) { Prec = 19, Scale = 4 };
                case "datetime": case "smalldatetime": case "date": case "datetime2": case "time": case "datetimeoffset": return new SqlType(K.DateTime);
                case "char": case "nchar": return new SqlType(K.String) { Len = p1 ?? 1, Fixed = true };
                case "varchar": case "nvarchar": return new SqlType(K.String) { Len = p1 ?? 1 };
                case "text": case "ntext": case "xml": case "sql_variant": return new SqlType(K.String);
                case "sysname": return new SqlType(K.String) { Len = 128 };
                case "binary": case "varbinary": case "image": return new SqlType(K.Binary) { Len = p1 ?? -1 };
                case "timestamp": case "rowversion": return new SqlType(K.Binary) { Len = 8, Timestamp = true };
                case "uniqueidentifier": return new SqlType(K.Guid);
            }
            throw new SqlError(2715, "Column, parameter, or variable: Cannot find data type " + name + ".");
        }

        public static SqlType From(DataTypeReference dt)
        {
            if (dt == null) return new SqlType(K.String);
            var name = dt.Name.BaseIdentifier.Value;
            int? p1 = null, p2 = null;
            if (dt is ParameterizedDataTypeReference pd && pd.Parameters.Count > 0)
            {
                var a = pd.Parameters[0];
                if (a is MaxLiteral) p1 = -1; else p1 = int.Parse(a.Value, Inv);
                if (pd.Parameters.Count > 1) p2 = int.Parse(pd.Parameters[1].Value, Inv);
            }
            return FromName(name, p1, p2);
        }

        /// <summary>
        /// Declared type kept in the SQLite schema; it fixes the column's affinity and is read back by DeclTypeOf.
        /// Decimal and money names carry "real" so SQLite keeps them as REAL (10.0 / 4 stays 2.5, as in T-SQL).
        /// </summary>
        public string DeclName
        {
            get
            {
                switch (Kind)
                {
                    case K.Int: return "int";
                    case K.SmallInt: return "smallint";
                    case K.TinyInt: return "tinyint";
                    case K.BigInt: return "bigint";
                    case K.Bit: return "bit";
                    case K.Float: return "float";
                    case K.Decimal: return "decimal_" + Prec + "_" + Scale + "_real";
                    case K.Money: return "money_real";
                    case K.DateTime: return Name == "smalldatetime" || Name == "date" ? Name : "datetime";
                    case K.Binary: return Timestamp ? "timestamp" : Name == "image" || Name == "binary" ? Name : "varbinary";
                    case K.Guid: return "uniqueidentifier";
                    default:
                        {
                            var n = Name == "varchar" || Name == "char" || Name == "nchar" || Name == "text" ? Name : Fixed ? "nchar" : Len > 0 ? "nvarchar" : "ntext";
                            return Len > 0 && n != "text" ? n + "(" + Len + ")" : n;
                        }
                }
            }
        }

        /// <summary>Reads back a declared type written by DeclName (or one SQLite gives to expressions).</summary>
        public static SqlType DeclTypeOf(string decl)
        {
            if (string.IsNullOrEmpty(decl)) return null;
            var d = decl.ToLowerInvariant();
            if (d.StartsWith("decimal_"))
            {
                var p = d.Split('_');
                return new SqlType(K.Decimal) { Prec = int.Parse(p[1], Inv), Scale = int.Parse(p[2], Inv) };
            }
            int paren = d.IndexOf('(');
            int? len = null;
            if (paren > 0) { int.TryParse(d.Substring(paren + 1).TrimEnd(')'), out var l); len = l; d = d.Substring(0, paren); }
            switch (d)
            {
                case "integer": case "int": return new SqlType(K.Int);
                case "num": return null;
                case "money_real": return FromName("money");
                case "bigint": case "bit": case "float": case "money": case "smallint": case "tinyint": case "smalldatetime": case "date":
                case "varchar": case "char": case "text": case "image": case "binary": case "datetime": case "timestamp": case "uniqueidentifier":
                case "nvarchar": case "nchar": case "ntext": case "varbinary":
                    return FromName(d, len ?? -1);
            }
            return null;
        }

        static string Trunc(string s, SqlType t) => t.Len > 0 && s.Length > t.Len ? s.Substring(0, t.Len) : s;

        /// <summary>Converts any value to what SQLite keeps for this type (long, double, string, byte[]) or null.</summary>
        public object ToStore(object v, int style = 0)
        {
            if (v == null || v is DBNull) return null;
            switch (Kind)
            {
                case K.Int: case K.BigInt: case K.SmallInt: case K.TinyInt:
                    {
                        if (v is long || v is int || v is short || v is byte) return Convert.ToInt64(v);
                        if (v is bool b) return b ? 1L : 0L;
                        if (v is double || v is decimal || v is float) return (long)Math.Truncate(Convert.ToDouble(v));
                        if (v is byte[] bytes) // binary / rowversion: its last bytes, big-endian
                        {
                            int n = Kind == K.BigInt ? 8 : Kind == K.Int ? 4 : Kind == K.SmallInt ? 2 : 1; long x = 0;
                            for (int i = Math.Max(0, bytes.Length - n); i < bytes.Length; i++) x = (x << 8) | bytes[i];
                            return Kind == K.Int ? (int)x : Kind == K.SmallInt ? (short)x : x;
                        }
                        var s = Values.AsString(v).Trim();
                        if (s == "") return 0L; // SQL Server converts an empty string to int 0
                        if (long.TryParse(s, NumberStyles.AllowLeadingSign, Inv, out var l)) return l;
                        throw Values.ConvError(s, "int");
                    }
                case K.Bit:
                    {
                        if (v is string s) { s = s.Trim(); if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L; if (s.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0L; }
                        return Values.ToDouble(v, "bit") != 0 ? 1L : 0L;
                    }
                case K.Float: return Values.ToDouble(v, "float");
                case K.Decimal: case K.Money:
                    {
                        double d = Values.ToDouble(v, Kind == K.Money ? "money" : "numeric");
                        return Math.Round(d, Kind == K.Money ? 4 : Scale, MidpointRounding.AwayFromZero);
                    }
                case K.DateTime:
                    {
                        var dt = Values.ToDateTime(v);
                        return dt.ToString(DateFormat, Inv);
                    }
                case K.Guid:
                    if (v is Guid g) return g.ToString().ToUpperInvariant();
                    if (Guid.TryParse(Values.AsString(v), out var g2)) return g2.ToString().ToUpperInvariant();
                    throw new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
                case K.Binary:
                    if (v is byte[]) return v;
                    if (v is string bs) return System.Text.Encoding.Unicode.GetBytes(bs);
                    if (v is long bl) { var lb = BitConverter.GetBytes(bl); Array.Reverse(lb); return lb; } // big-endian, as SQL Server
                    return v;
                default:
                    {
                        string s;
                        if (v is DateTime dtv) s = Values.FormatDate(dtv, style);
                        else if (v is string str && style != 0 && Values.LooksLikeDate(str)) s = Values.FormatDate(Values.ToDateTime(str), style);
                        else if (v is byte[] by) s = System.Text.Encoding.Unicode.GetString(by);
                        else s = Values.AsString(v);
                        return Trunc(s, this);
                    }
            }
        }

        /// <summary>Converts a stored value to the .NET object that TdsType.WriteValue writes for this type.</summary>
        public object ToClr(object v)
        {
            v = ToStore(v);
            if (v == null) return null;
            switch (Kind)
            {
                case K.Decimal: case K.Money: return Convert.ToDecimal(v is double d ? (decimal)d : Convert.ToDecimal(v));
                case K.DateTime: return Values.ToDateTime(v);
                case K.Guid: return Guid.Parse((string)v);
                default: return v;
            }
        }
    }

    /// <summary>Value helpers shared by the engine and the T-SQL functions.</summary>
    static class Values
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] DateFormats = {
            "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss.ff", "yyyy-MM-dd HH:mm:ss.f", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
            "yyyy-M-d H:m:s.fff", "yyyy-M-d H:m:s", "yyyy-M-d H:m", "yyyy-M-d", "yyyy/M/d H:m:s", "yyyy/M/d H:m", "yyyy/M/d", "yyyyMMdd", "yyyyMMdd HH:mm:ss",
            "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff", "HH:mm:ss", "HH:mm" };

        public static SqlError ConvError(string s, string type) =>
            new SqlError(245, "Conversion failed when converting the varchar value '" + s + "' to data type " + type + ".");

        public static string AsString(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s: return s;
                case double d: return d.ToString("0.##############", Inv);
                case decimal m: return m.ToString(Inv);
                case bool b: return b ? "1" : "0";
                case DateTime dt: return dt.ToString(SqlType.DateFormat, Inv);
                case byte[] by: return System.Text.Encoding.Unicode.GetString(by);
                default: return Convert.ToString(v, Inv);
            }
        }

        public static bool IsNumber(object v) => v is long || v is double || v is int || v is decimal || v is short || v is byte || v is float || v is bool;

        public static double ToDouble(object v, string type)
        {
            if (v is bool b) return b ? 1 : 0;
            if (IsNumber(v)) return Convert.ToDouble(v, Inv);
            var s = AsString(v).Trim();
            if (s == "") return 0;
            if (double.TryParse(s, NumberStyles.Float, Inv, out var d)) return d;
            throw ConvError(s, type);
        }

        public static bool TryNumber(object v, out double d)
        {
            d = 0;
            if (v is bool b) { d = b ? 1 : 0; return true; }
            if (IsNumber(v)) { d = Convert.ToDouble(v, Inv); return true; }
            return v is string s && double.TryParse(s.Trim(), NumberStyles.Float, Inv, out d);
        }

        public static bool LooksLikeDate(string s) =>
            s != null && s.Length >= 8 && char.IsDigit(s[0]) && char.IsDigit(s[1]) && char.IsDigit(s[2]) && char.IsDigit(s[3]) && (s[4] == '-' || s[4] == '/' || (s.Length == 8 && char.IsDigit(s[4])));

        public static bool TryDate(object v, out DateTime d)
        {
            d = default;
            if (v is DateTime dt) { d = dt; return true; }
            if (v is string s)
            {
                s = s.Trim();
                return DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces, out d)
                    || DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d);
            }
            return false;
        }

        public static DateTime ToDateTime(object v)
        {
            if (TryDate(v, out var d)) return d;
            if (IsNumber(v)) return new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, Inv));
            throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
        }

        public static string FormatDate(DateTime d, int style)
        {
            switch (style)
            {
                case 8: case 108: return d.ToString("HH:mm:ss", Inv);
                case 23: return d.ToString("yyyy-MM-dd", Inv);
                case 102: return d.ToString("yyyy.MM.dd", Inv);
                case 111: return d.ToString("yyyy/MM/dd", Inv);
                case 112: return d.ToString("yyyyMMdd", Inv);
                case 114: return d.ToString("HH:mm:ss:fff", Inv);
                case 20: case 120: return d.ToString("yyyy-MM-dd HH:mm:ss", Inv);
                case 126: return d.ToString("yyyy-MM-ddTHH:mm:ss.fff", Inv);
                case 101: return d.ToString("MM/dd/yyyy", Inv);
                case 103: return d.ToString("dd/MM/yyyy", Inv);
                default: return d.ToString(SqlType.DateFormat, Inv);
            }
        }

        /// <summary>T-SQL comparison: null when either side is null; strings compare case-blind and without trailing spaces; numbers and dates by value.</summary>
        public static int? Compare(object a, object b)
        {
            if (a == null || b == null || a is DBNull || b is DBNull) return null;
            if (IsNumber(a) || IsNumber(b))
            {
                if (TryNumber(a, out var x) && TryNumber(b, out var y)) return x.CompareTo(y);
                if (IsNumber(a) && IsNumber(b)) return 0;
                var s = IsNumber(a) ? b : a;
                throw ConvError(AsString(s), "int");
            }
            if (a is byte[] ba && b is byte[] bb)
            {
                for (int i = 0; i < Math.Min(ba.Length, bb.Length); i++) if (ba[i] != bb[i]) return ba[i].CompareTo(bb[i]);
                return ba.Length.CompareTo(bb.Length);
            }
            string sa = AsString(a), sb = AsString(b);
            if (LooksLikeDate(sa) && LooksLikeDate(sb) && TryDate(sa, out var da) && TryDate(sb, out var db)) return da.CompareTo(db);
            return string.Compare(sa.TrimEnd(' '), sb.TrimEnd(' '), CultureInfo.InvariantCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreWidth);
        }
    }
}
