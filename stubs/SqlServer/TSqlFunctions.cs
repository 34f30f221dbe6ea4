// Stand-in for SQL Server's client (System.Data.SqlClient), running on SQLite (Mono.Data.Sqlite).
// This file: the T-SQL built-in functions SQLite lacks, registered as SQLite functions (tsql_*),
// plus the value conversions (dates, bits, CONVERT) the rest of the stand-in shares.
using System;
using System.Globalization;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal static class TSqlFunctions
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] DateFormats = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss", "yyyyMMdd", "yyyy/M/d H:mm:ss", "yyyy/M/d H:mm", "yyyy/M/d", "yyyy-M-d H:mm:ss", "yyyy-M-d" };
        static bool registered;

        public static void Register()
        {
            if (registered) return;
            foreach (var t in typeof(TSqlFunctions).GetNestedTypes(Reflection.BindingFlags.NonPublic))
                if (t.IsSubclassOf(typeof(SqliteFunction))) SqliteFunction.RegisterFunction(t);
            registered = true;
        }

        /// <summary>Text with a date (ISO, yyyyMMdd, culture formats) to DateTime.</summary>
        public static bool TryDate(object v, out DateTime d)
        {
            d = default(DateTime);
            if (v is DateTime dt) { d = dt; return true; }
            var s = v as string;
            if (s == null) return false;
            s = s.Trim();
            return DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces, out d)
                || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out d)
                || DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d);
        }

        public static string FormatDate(DateTime d) => d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", Inv);

        /// <summary>A .NET value as SQLite stores it (dates as ISO text, bits as 0/1).</summary>
        public static object ToDb(object v)
        {
            switch (v)
            {
                case null: return DBNull.Value;
                case DateTime d: return FormatDate(d);
                case bool b: return b ? 1L : 0L;
                case Guid g: return g.ToString().ToUpperInvariant();
                case decimal m: return (double)m;
                case char c: return c.ToString();
                case int _: case short _: case byte _: return Convert.ToInt64(v);
                default: return v;
            }
        }

        static bool TryNumber(object v, out object n)
        {
            n = v;
            if (v is long || v is double) return true;
            var s = (v as string)?.Trim();
            if (long.TryParse(s, NumberStyles.AllowLeadingSign, Inv, out long l)) { n = l; return true; }
            if (double.TryParse(s, NumberStyles.Float, Inv, out double x)) { n = x; return true; }
            return false;
        }

        static string Text(object v) => v is double x ? x.ToString("R", Inv) : Convert.ToString(v, Inv);

        /// <summary>T-SQL '+': string concatenation when both sides are text, else numeric addition.</summary>
        public static object Add(object a, object b)
        {
            if (a is DBNull || b is DBNull || a == null || b == null) return DBNull.Value;
            if (a is string && b is string) return (string)a + (string)b;
            if (a is string sa && !TryNumber(sa, out _) && TryDate(sa, out DateTime da) && TryNumber(b, out object nb)) return FormatDate(da.AddDays(Convert.ToDouble(nb)));
            if (TryNumber(a, out object x) && TryNumber(b, out object y))
                return x is long l1 && y is long l2 ? (object)(l1 + l2) : Convert.ToDouble(x) + Convert.ToDouble(y);
            // Non-numeric text joins a number as text, so 'A' + 1 gives 'A1'. SQL Server instead
            // converts the text to int and raises a conversion error.
            return Text(a) + Text(b);
        }

        /// <summary>CONVERT(type, value, style) / CAST(value AS type); type as written, e.g. "varchar(10)".</summary>
        public static object ConvertTo(string type, object v, object style)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            int p = type.IndexOf('(');
            string name = (p < 0 ? type : type.Substring(0, p)).Trim().ToLowerInvariant();
            switch (name)
            {
                case "int": case "bigint": case "smallint": case "tinyint":
                    if (v is double dv) return (long)Math.Truncate(dv);
                    // Text such as '12.5' is truncated to 12 and non-numeric text gives NULL. SQL
                    // Server's CONVERT to int raises a conversion error in both cases.
                    return TryNumber(v, out object n) ? (n is double dn ? (long)Math.Truncate(dn) : n) : DBNull.Value;
                case "bit":
                    return Bit(v);
                case "decimal": case "numeric": case "money": case "smallmoney": case "float": case "real":
                    if (!TryNumber(v, out object f)) return DBNull.Value;
                    string[] ps = p < 0 ? new string[0] : type.Substring(p + 1).TrimEnd(')').Split(',');
                    // Decimal and money results come back as double, which can lose digits that
                    // SQL Server's decimal keeps.
                    return name == "decimal" || name == "numeric" ? Math.Round(Convert.ToDouble(f), ps.Length > 1 ? int.Parse(ps[1]) : 0, MidpointRounding.AwayFromZero)
                        : name.EndsWith("money") ? Math.Round(Convert.ToDouble(f), 4) : Convert.ToDouble(f);
                case "date":
                    return TryDate(v, out DateTime d1) ? d1.ToString("yyyy-MM-dd", Inv) : DBNull.Value;
                case "datetime": case "datetime2": case "smalldatetime":
                    return TryDate(v, out DateTime d2) ? FormatDate(d2) : DBNull.Value;
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname":
                    string s = style is long st && !(v is long) && TryDate(v, out DateTime d3) ? DateStyle(d3, (int)st) : Text(v);
                    // Only varchar and nvarchar get SQL Server's default length of 30. In SQL
                    // Server, char and nchar without a length are also cut to 30, and char(n)
                    // values are padded with spaces to n; neither happens here.
                    string len = p < 0 ? (name == "varchar" || name == "nvarchar" ? "30" : null) : type.Substring(p + 1).TrimEnd(')');
                    return int.TryParse(len, out int max) && s.Length > max ? s.Substring(0, max) : s;
                default:
                    return Text(v);
            }
        }

        static string DateStyle(DateTime d, int style)
        {
            switch (style)
            {
                case 8: case 108: return d.ToString("HH:mm:ss", Inv);
                case 23: return d.ToString("yyyy-MM-dd", Inv);
                case 20: case 120: return d.ToString("yyyy-MM-dd HH:mm:ss", Inv);
                case 21: case 121: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
                case 101: return d.ToString("MM/dd/yyyy", Inv);
                case 102: return d.ToString("yyyy.MM.dd", Inv);
                case 111: return d.ToString("yyyy/MM/dd", Inv);
                case 112: return d.ToString("yyyyMMdd", Inv);
                default: return FormatDate(d);
            }
        }

        /// <summary>'true'/'false'/numbers written to a bit column to 1/0.</summary>
        public static object Bit(object v)
        {
            if (v is string s)
            {
                if (s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
                if (s.Trim().Equals("false", StringComparison.OrdinalIgnoreCase)) return 0L;
                if (!TryNumber(s, out object n)) throw new DataException("Conversion failed when converting the nvarchar value '" + s + "' to data type bit.");
                v = n;
            }
            return v is long l ? (l != 0 ? 1L : 0L) : v is double x ? (x != 0 ? 1L : 0L) : v;
        }

        static string Part(object p)
        {
            switch (Convert.ToString(p).ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "quarter": case "qq": case "q": return "quarter";
                case "month": case "mm": case "m": return "month";
                case "dayofyear": case "dy": case "y": return "dayofyear";
                case "week": case "wk": case "ww": return "week";
                case "weekday": case "dw": return "weekday";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                case "millisecond": case "ms": return "millisecond";
                // An unknown date part falls back to day, whereas SQL Server raises an error for
                // an unrecognized datepart.
                default: return "day";
            }
        }

        static object DateAdd(object part, object n, object v)
        {
            if (!TryDate(v, out DateTime d) || !TryNumber(n, out object num)) return DBNull.Value;
            double k = Convert.ToDouble(num);
            int i = (int)k;
            switch (Part(part))
            {
                case "year": d = d.AddYears(i); break;
                case "quarter": d = d.AddMonths(3 * i); break;
                case "month": d = d.AddMonths(i); break;
                case "week": d = d.AddDays(7 * i); break;
                case "hour": d = d.AddHours(i); break;
                case "minute": d = d.AddMinutes(i); break;
                case "second": d = d.AddSeconds(i); break;
                case "millisecond": d = d.AddMilliseconds(i); break;
                default: d = d.AddDays(i); break;
            }
            return FormatDate(d);
        }

        /// <summary>DATEDIFF counts the boundaries crossed between the two dates.</summary>
        static object DateDiff(object part, object a, object b)
        {
            if (!TryDate(a, out DateTime x) || !TryDate(b, out DateTime y)) return DBNull.Value;
            switch (Part(part))
            {
                case "year": return (long)(y.Year - x.Year);
                case "quarter": return (long)((y.Year * 4 + (y.Month - 1) / 3) - (x.Year * 4 + (x.Month - 1) / 3));
                case "month": return (long)((y.Year * 12 + y.Month) - (x.Year * 12 + x.Month));
                case "week": return (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).Days / 7);
                case "hour": return y.Ticks / TimeSpan.TicksPerHour - x.Ticks / TimeSpan.TicksPerHour;
                case "minute": return y.Ticks / TimeSpan.TicksPerMinute - x.Ticks / TimeSpan.TicksPerMinute;
                case "second": return y.Ticks / TimeSpan.TicksPerSecond - x.Ticks / TimeSpan.TicksPerSecond;
                case "millisecond": return y.Ticks / TimeSpan.TicksPerMillisecond - x.Ticks / TimeSpan.TicksPerMillisecond;
                default: return (long)(y.Date - x.Date).TotalDays;
            }
        }

        static object DatePart(object part, object v)
        {
            if (!TryDate(v, out DateTime d)) return DBNull.Value;
            switch (Part(part))
            {
                case "year": return (long)d.Year;
                case "quarter": return (long)((d.Month - 1) / 3 + 1);
                case "month": return (long)d.Month;
                case "dayofyear": return (long)d.DayOfYear;
                // Week and weekday numbers assume Sunday starts the week, as with SQL Server's
                // us_english default; SET DATEFIRST has no effect here.
                case "week": return (long)((d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1);
                case "weekday": return (long)d.DayOfWeek + 1;
                case "hour": return (long)d.Hour;
                case "minute": return (long)d.Minute;
                case "second": return (long)d.Second;
                case "millisecond": return (long)d.Millisecond;
                default: return (long)d.Day;
            }
        }

        static bool Null(object[] a) => Array.Exists(a, x => x == null || x is DBNull);

        [SqliteFunction(Name = "tsql_add", Arguments = 2, FuncType = FunctionType.Scalar)]
        class AddFn : SqliteFunction { public override object Invoke(object[] a) => Add(a[0], a[1]); }

        [SqliteFunction(Name = "tsql_convert", Arguments = 3, FuncType = FunctionType.Scalar)]
        class ConvertFn : SqliteFunction { public override object Invoke(object[] a) { try { return ConvertTo((string)a[0], a[1], a[2]); } catch (DataException e) { return e; } } }

        [SqliteFunction(Name = "tsql_getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        class GetDateFn : SqliteFunction { public override object Invoke(object[] a) => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv); }

        [SqliteFunction(Name = "tsql_newid", Arguments = 0, FuncType = FunctionType.Scalar)]
        class NewIdFn : SqliteFunction { public override object Invoke(object[] a) => Guid.NewGuid().ToString().ToUpperInvariant(); }

        [SqliteFunction(Name = "tsql_dateadd", Arguments = 3, FuncType = FunctionType.Scalar)]
        class DateAddFn : SqliteFunction { public override object Invoke(object[] a) => DateAdd(a[0], a[1], a[2]); }

        [SqliteFunction(Name = "tsql_datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
        class DateDiffFn : SqliteFunction { public override object Invoke(object[] a) => DateDiff(a[0], a[1], a[2]); }

        [SqliteFunction(Name = "tsql_datepart", Arguments = 2, FuncType = FunctionType.Scalar)]
        class DatePartFn : SqliteFunction { public override object Invoke(object[] a) => DatePart(a[0], a[1]); }

        /// <summary>Normalises text written to a datetime ("datetime") or date ("date") column.</summary>
        [SqliteFunction(Name = "tsql_dt", Arguments = 2, FuncType = FunctionType.Scalar)]
        class NormDateFn : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                object v = a[0] is long l && l >= 17530101 && l <= 99991231 ? l.ToString(Inv) : a[0];   // 'yyyyMMdd' made a number by the column's affinity
                return v is string && TryDate(v, out DateTime d) ? ((string)a[1] == "date" ? d.ToString("yyyy-MM-dd", Inv) : FormatDate(d)) : a[0];
            }
        }

        /// <summary>A conversion error is returned, not thrown: Mono.Data.Sqlite makes a returned exception the statement's error.</summary>
        [SqliteFunction(Name = "tsql_bit", Arguments = 1, FuncType = FunctionType.Scalar)]
        class BitFn : SqliteFunction { public override object Invoke(object[] a) { try { return Bit(a[0]); } catch (DataException e) { return e; } } }

        [SqliteFunction(Name = "tsql_len", Arguments = 1, FuncType = FunctionType.Scalar)]
        class LenFn : SqliteFunction { public override object Invoke(object[] a) => Null(a) ? DBNull.Value : (object)(long)Text(a[0]).TrimEnd(' ').Length; }

        [SqliteFunction(Name = "tsql_left", Arguments = 2, FuncType = FunctionType.Scalar)]
        class LeftFn : SqliteFunction
        {
            /// <summary>
            /// A negative length gives an empty string, whereas SQL Server's LEFT raises an invalid
            /// length error.
            /// </summary>
            public override object Invoke(object[] a) { if (Null(a)) return DBNull.Value; var s = Text(a[0]); return s.Substring(0, Math.Max(0, Math.Min(s.Length, Convert.ToInt32(a[1])))); }
        }

        [SqliteFunction(Name = "tsql_right", Arguments = 2, FuncType = FunctionType.Scalar)]
        class RightFn : SqliteFunction
        {
            /// <summary>
            /// As with LEFT, a negative length gives empty text, whereas SQL Server raises an
            /// error.
            /// </summary>
            public override object Invoke(object[] a) { if (Null(a)) return DBNull.Value; var s = Text(a[0]); int n = Math.Max(0, Math.Min(s.Length, Convert.ToInt32(a[1]))); return s.Substring(s.Length - n); }
        }

        [SqliteFunction(Name = "tsql_charindex", Arguments = -1, FuncType = FunctionType.Scalar)]
        class CharIndexFn : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a)) return DBNull.Value;
                string s = Text(a[1]);
                int start = a.Length > 2 ? Math.Max(1, Convert.ToInt32(a[2])) : 1;
                // Matching ignores case whatever the collation, whereas SQL Server follows the
                // column or database collation.
                return start > s.Length ? 0L : (long)(s.IndexOf(Text(a[0]), start - 1, StringComparison.OrdinalIgnoreCase) + 1);
            }
        }

        [SqliteFunction(Name = "tsql_stuff", Arguments = 4, FuncType = FunctionType.Scalar)]
        class StuffFn : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a)) return DBNull.Value;
                string s = Text(a[0]);
                int start = Convert.ToInt32(a[1]), len = Convert.ToInt32(a[2]);
                if (start < 1 || start > s.Length || len < 0) return DBNull.Value;
                return s.Substring(0, start - 1) + Text(a[3]) + s.Substring(Math.Min(s.Length, start - 1 + len));
            }
        }

        [SqliteFunction(Name = "tsql_concat", Arguments = -1, FuncType = FunctionType.Scalar)]
        class ConcatFn : SqliteFunction
        {
            public override object Invoke(object[] a) { var sb = new StringBuilder(); foreach (var x in a) if (!(x is DBNull)) sb.Append(Text(x)); return sb.ToString(); }
        }

        /// <summary>(select sep + x ... for xml path('')): concatenation in row order, XML-escaped, NULL over no rows.</summary>
        [SqliteFunction(Name = "tsql_xmlagg", Arguments = 1, FuncType = FunctionType.Aggregate)]
        class XmlAggFn : SqliteFunction
        {
            public override void Step(object[] a, int step, ref object ctx)
            {
                var sb = ctx as StringBuilder ?? new StringBuilder();
                ctx = sb;
                if (!(a[0] is DBNull)) sb.Append(Text(a[0]).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\r", "&#x0D;"));
            }
            public override object Final(object ctx) => ctx == null ? (object)DBNull.Value : ctx.ToString();
        }
    }
}
