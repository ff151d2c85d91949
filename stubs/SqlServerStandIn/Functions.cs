// Stands in for SQL Server: the T-SQL built-in functions and operators that SQLite lacks or does
// differently, registered as SQLite functions on every connection.
using System;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Functions
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static object N(object v) => v is DBNull ? null : v;

        public static void Register(SqliteConnection c, Engine e)
        {
            void Fn(string name, Func<object[], object> f) =>
                c.CreateFunction(name, (object[] a) => { try { return f(a); } catch (SqlError err) { e.FunctionError = err; throw; } });
            Fn("tsql_add", a => Add(N(a[0]), N(a[1])));
            Fn("tsql_sub", a => Sub(N(a[0]), N(a[1])));
            Fn("tsql_cmp", a => (object)Values.Compare(N(a[0]), N(a[1])));
            Fn("tsql_convert", a => Convert(N(a[0]), N(a[1]), a.Length > 2 && N(a[2]) != null ? (int)(long)a[2] : 0));
            Fn("tsql_now", a => DateTime.Now.ToString(SqlType.DateFormat, Inv));
            Fn("tsql_utcnow", a => DateTime.UtcNow.ToString(SqlType.DateFormat, Inv));
            Fn("tsql_dateadd", a => DateAdd((string)a[0], N(a[1]), N(a[2])));
            Fn("tsql_datediff", a => DateDiff((string)a[0], N(a[1]), N(a[2])));
            Fn("tsql_datepart", a => DatePart((string)a[0], N(a[1])));
            Fn("tsql_datename", a => DateName((string)a[0], N(a[1])));
            Fn("tsql_charindex", a => CharIndex(N(a[0]), N(a[1]), a.Length > 2 ? N(a[2]) : null));
            Fn("tsql_substring", a => Substring(N(a[0]), N(a[1]), N(a[2])));
            Fn("tsql_left", a => N(a[0]) == null || N(a[1]) == null ? null : Substring(a[0], 1L, a[1]));
            Fn("tsql_right", a => Right(N(a[0]), N(a[1])));
            Fn("tsql_len", a => N(a[0]) == null ? null : (object)(long)Values.AsString(a[0]).TrimEnd(' ').Length);
            Fn("tsql_replicate", a => N(a[0]) == null || N(a[1]) == null ? null : Repeat(Values.AsString(a[0]), System.Convert.ToInt32(a[1])));
            Fn("tsql_space", a => N(a[0]) == null ? null : Repeat(" ", System.Convert.ToInt32(a[0])));
            Fn("tsql_str", a => Str(N(a[0]), a.Length > 1 ? N(a[1]) : null, a.Length > 2 ? N(a[2]) : null));
            Fn("tsql_stuff", a => Stuff(N(a[0]), N(a[1]), N(a[2]), N(a[3])));
            Fn("tsql_round", a => Round(N(a[0]), N(a[1]), a.Length > 2 ? N(a[2]) : null));
            Fn("tsql_ceiling", a => N(a[0]) == null ? null : Whole(Math.Ceiling(Values.ToDouble(a[0], "float")), a[0]));
            Fn("tsql_floor", a => N(a[0]) == null ? null : Whole(Math.Floor(Values.ToDouble(a[0], "float")), a[0]));
            Fn("tsql_power", a => N(a[0]) == null || N(a[1]) == null ? null : (object)Math.Pow(Values.ToDouble(a[0], "float"), Values.ToDouble(a[1], "float")));
            Fn("tsql_isnumeric", a => (object)(N(a[0]) != null && Values.TryNumber(a[0], out _) ? 1L : 0L));
            Fn("tsql_isdate", a => (object)(N(a[0]) is string s && Values.TryDate(s, out _) ? 1L : 0L));
            Fn("tsql_newid", a => Guid.NewGuid().ToString().ToUpperInvariant());
            Fn("tsql_objname", a => ObjName(Values.AsString(N(a[0]))));
            Fn("tsql_reverse", a => N(a[0]) == null ? null : Reverse(Values.AsString(a[0])));
            Fn("tsql_ltrim", a => N(a[0]) == null ? null : Values.AsString(a[0]).TrimStart(' '));
            Fn("tsql_rtrim", a => N(a[0]) == null ? null : Values.AsString(a[0]).TrimEnd(' '));
            Fn("tsql_rv", a => { var b = BitConverter.GetBytes((long)a[0]); Array.Reverse(b); return b; });
            Fn("tsql_udf", a => e.CallFunction((string)a[0], a));
        }

        static string Repeat(string s, int n) { var b = new System.Text.StringBuilder(); for (int i = 0; i < n; i++) b.Append(s); return b.ToString(); }
        static string Reverse(string s) { var c = s.ToCharArray(); Array.Reverse(c); return new string(c); }

        /// <summary>Strips brackets, database and schema from an object name ('dbo.[t]' → 't').</summary>
        public static string ObjName(string s)
        {
            if (s == null) return null;
            s = s.Trim();
            int dot = s.LastIndexOf('.');
            if (dot >= 0) s = s.Substring(dot + 1);
            return s.Trim('[', ']', '"');
        }

        static object Whole(double d, object like) => like is long ? (object)(long)d : d;

        /// <summary>T-SQL '+': numbers add, strings concatenate, a date plus a number adds days.</summary>
        public static object Add(object a, object b)
        {
            if (a == null || b == null) return null;
            if (a is string sa && b is string sb) return sa + sb;
            if (a is long la && b is long lb) return la + lb;
            if (a is string da && Values.IsNumber(b) && Values.LooksLikeDate(da) && Values.TryDate(da, out var d1))
                return d1.AddDays(Values.ToDouble(b, "float")).ToString(SqlType.DateFormat, Inv);
            if (a is byte[] ba && b is byte[] bb) { var r = new byte[ba.Length + bb.Length]; ba.CopyTo(r, 0); bb.CopyTo(r, ba.Length); return r; }
            double x = Values.ToDouble(a, "int"), y = Values.ToDouble(b, "int");
            if (a is string && b is long || a is long && b is string)
            {
                if (x == Math.Floor(x) && y == Math.Floor(y)) return (long)(x + y);
            }
            return x + y;
        }

        public static object Sub(object a, object b)
        {
            if (a == null || b == null) return null;
            if (a is long la && b is long lb) return la - lb;
            if (a is string da && Values.IsNumber(b) && Values.LooksLikeDate(da) && Values.TryDate(da, out var d1))
                return d1.AddDays(-Values.ToDouble(b, "float")).ToString(SqlType.DateFormat, Inv);
            return Values.ToDouble(a, "int") - Values.ToDouble(b, "int");
        }

        /// <summary>CAST / CONVERT: the type comes as 'name|p1|p2'.</summary>
        public static object Convert(object v, object type, int style)
        {
            var p = ((string)type).Split('|');
            var t = SqlType.FromName(p[0], p.Length > 1 && p[1] != "" ? int.Parse(p[1], Inv) : (int?)null, p.Length > 2 && p[2] != "" ? int.Parse(p[2], Inv) : (int?)null);
            if (t.Kind == K.String && t.Len == 1 && (p.Length < 2 || p[1] == "")) t.Len = 30;
            if (t.Kind == K.DateTime && v is string s && style == 112 && s.Length == 8) v = s.Substring(0, 4) + "-" + s.Substring(4, 2) + "-" + s.Substring(6, 2);
            return t.ToStore(v, style);
        }

        static string Unit(string part)
        {
            switch (part.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "quarter": case "qq": case "q": return "quarter";
                case "month": case "mm": case "m": return "month";
                case "dayofyear": case "dy": case "y": return "dayofyear";
                case "day": case "dd": case "d": return "day";
                case "week": case "wk": case "ww": return "week";
                case "weekday": case "dw": case "w": return "weekday";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                case "millisecond": case "ms": return "millisecond";
            }
            throw new SqlError(155, "'" + part + "' is not a recognized datepart option.");
        }

        static object DateAdd(string part, object n, object d)
        {
            if (n == null || d == null) return null;
            var dt = Values.ToDateTime(d);
            double k = Values.ToDouble(n, "int");
            int ki = (int)Math.Truncate(k);
            switch (Unit(part))
            {
                case "year": dt = dt.AddYears(ki); break;
                case "quarter": dt = dt.AddMonths(3 * ki); break;
                case "month": dt = dt.AddMonths(ki); break;
                case "week": dt = dt.AddDays(7 * ki); break;
                case "hour": dt = dt.AddHours(ki); break;
                case "minute": dt = dt.AddMinutes(ki); break;
                case "second": dt = dt.AddSeconds(ki); break;
                case "millisecond": dt = dt.AddMilliseconds(ki); break;
                default: dt = dt.AddDays(ki); break;
            }
            return dt.ToString(SqlType.DateFormat, Inv);
        }

        static object DateDiff(string part, object a, object b)
        {
            if (a == null || b == null) return null;
            var x = Values.ToDateTime(a); var y = Values.ToDateTime(b);
            switch (Unit(part))
            {
                case "year": return (long)(y.Year - x.Year);
                case "quarter": return (long)((y.Year * 4 + (y.Month - 1) / 3) - (x.Year * 4 + (x.Month - 1) / 3));
                case "month": return (long)((y.Year * 12 + y.Month) - (x.Year * 12 + x.Month));
                case "week": return (long)Math.Floor(((y.Date - x.Date).TotalDays + (int)x.DayOfWeek - (int)y.DayOfWeek) / 7.0 + 0.0) + ((int)y.DayOfWeek < (int)x.DayOfWeek ? 1 : 0);
                case "hour": return (long)Math.Floor((Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour)).TotalHours);
                case "minute": return (long)Math.Round((Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute)).TotalMinutes);
                case "second": return (long)Math.Round((Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond)).TotalSeconds);
                case "millisecond": return (long)Math.Round((y - x).TotalMilliseconds);
                default: return (long)(y.Date - x.Date).TotalDays;
            }
        }

        static DateTime Trunc(DateTime d, long unit) => new DateTime(d.Ticks - d.Ticks % unit);

        static object DatePart(string part, object d)
        {
            if (d == null) return null;
            var dt = Values.ToDateTime(d);
            switch (Unit(part))
            {
                case "year": return (long)dt.Year;
                case "quarter": return (long)((dt.Month - 1) / 3 + 1);
                case "month": return (long)dt.Month;
                case "dayofyear": return (long)dt.DayOfYear;
                case "day": return (long)dt.Day;
                case "week": return (long)((dt.DayOfYear + (int)new DateTime(dt.Year, 1, 1).DayOfWeek - 1) / 7 + 1);
                case "weekday": return (long)dt.DayOfWeek + 1;
                case "hour": return (long)dt.Hour;
                case "minute": return (long)dt.Minute;
                case "second": return (long)dt.Second;
                default: return (long)dt.Millisecond;
            }
        }

        static object DateName(string part, object d)
        {
            if (d == null) return null;
            var dt = Values.ToDateTime(d);
            var u = Unit(part);
            if (u == "weekday") return dt.DayOfWeek.ToString();
            if (u == "month") return Inv.DateTimeFormat.GetMonthName(dt.Month);
            return Values.AsString(DatePart(part, d));
        }

        static object CharIndex(object find, object s, object start)
        {
            if (find == null || s == null) return null;
            string f = Values.AsString(find), str = Values.AsString(s);
            int st = start == null ? 1 : Math.Max(1, System.Convert.ToInt32(start));
            if (f.Length == 0 || st > str.Length) return 0L;
            return (long)(str.IndexOf(f, st - 1, StringComparison.OrdinalIgnoreCase) + 1);
        }

        static object Substring(object s, object start, object len)
        {
            if (s == null || start == null || len == null) return null;
            int st = System.Convert.ToInt32(start), ln = System.Convert.ToInt32(len);
            if (ln < 0) throw new SqlError(537, "Invalid length parameter passed to the LEFT or SUBSTRING function.");
            if (s is byte[] b)
            {
                int bf = Math.Max(st, 1), bt = Math.Min(st + ln, b.Length + 1);
                if (bt <= bf) return new byte[0];
                var r = new byte[bt - bf]; Array.Copy(b, bf - 1, r, 0, r.Length); return r;
            }
            string str = Values.AsString(s);
            int from = Math.Max(st, 1), to = Math.Min(st + ln, str.Length + 1);
            return to <= from ? "" : str.Substring(from - 1, to - from);
        }

        static object Right(object s, object n)
        {
            if (s == null || n == null) return null;
            string str = Values.AsString(s); int k = System.Convert.ToInt32(n);
            if (k < 0) throw new SqlError(536, "Invalid length parameter passed to the RIGHT function.");
            return k >= str.Length ? str : str.Substring(str.Length - k);
        }

        static object Str(object v, object len, object dec)
        {
            if (v == null) return null;
            int l = len == null ? 10 : System.Convert.ToInt32(len), d = dec == null ? 0 : System.Convert.ToInt32(dec);
            var s = Math.Round(Values.ToDouble(v, "float"), d, MidpointRounding.AwayFromZero).ToString("F" + d, Inv);
            return s.Length > l ? new string('*', l) : s.PadLeft(l);
        }

        static object Stuff(object s, object start, object len, object ins)
        {
            if (s == null || start == null || len == null) return null;
            string str = Values.AsString(s); int st = System.Convert.ToInt32(start), ln = System.Convert.ToInt32(len);
            if (st < 1 || st > str.Length) return null;
            return str.Substring(0, st - 1) + (Values.AsString(ins) ?? "") + (st - 1 + ln < str.Length ? str.Substring(st - 1 + ln) : "");
        }

        static object Round(object v, object n, object trunc)
        {
            if (v == null || n == null) return null;
            int k = System.Convert.ToInt32(n);
            if (v is long l)
            {
                if (k >= 0) return l;
                double f = Math.Pow(10, -k);
                return (long)((trunc != null && System.Convert.ToInt64(trunc) != 0 ? Math.Truncate(l / f) : Math.Round(l / f, MidpointRounding.AwayFromZero)) * f);
            }
            double d = Values.ToDouble(v, "float");
            double p = Math.Pow(10, k);
            if (trunc != null && System.Convert.ToInt64(trunc) != 0) return Math.Truncate(d * p) / p;
            return k >= 0 ? Math.Round(d, Math.Min(k, 15), MidpointRounding.AwayFromZero) : Math.Round(d / Math.Pow(10, -k), MidpointRounding.AwayFromZero) * Math.Pow(10, -k);
        }
    }
}
