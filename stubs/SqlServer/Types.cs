/*
 * Models T-SQL column types and value conversions over SQLite storage, and registers T-SQL date
 * and string functions as SQLite functions on each connection.
 */
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

// SQL Server error raised to the client as an ERROR token
class SqlErr : Exception
{
    [ThreadStatic] public static SqlErr Last;
    public int Num; public byte Class;
    public SqlErr(int num, string msg, byte cls = 16) : base(msg) { Num = num; Class = cls; Last = this; }
}

enum TypeKind { Null, Bit, TinyInt, SmallInt, Int, BigInt, Dec, Float, Date, Str, Bin }

// a SQL Server type: kind, declared name, length (chars, -1 = max), precision and scale
sealed class SqlType
{
    public TypeKind Kind; public string Name; public int Len, Precision, Scale;
    public SqlType(TypeKind k, string name, int len = 0, int p = 0, int s = 0) { Kind = k; Name = name; Len = len; Precision = p; Scale = s; }
    public static readonly SqlType Null = new(TypeKind.Null, "int"), Bit = new(TypeKind.Bit, "bit"), TinyInt = new(TypeKind.TinyInt, "tinyint"),
        SmallInt = new(TypeKind.SmallInt, "smallint"), Int = new(TypeKind.Int, "int"), BigInt = new(TypeKind.BigInt, "bigint"),
        Float = new(TypeKind.Float, "float"), Date = new(TypeKind.Date, "datetime"), NMax = new(TypeKind.Str, "nvarchar", -1), Bin = new(TypeKind.Bin, "varbinary", -1);
    public static SqlType Str(int len, string name = "varchar") => new(TypeKind.Str, name, len);
    public static SqlType Dec(int p, int s, string name = "decimal") => new(TypeKind.Dec, name, 0, p, s);
    public bool IsStr => Kind == TypeKind.Str;
    public bool IsInt => Kind >= TypeKind.Bit && Kind <= TypeKind.BigInt;
    public bool IsNum => Kind >= TypeKind.Bit && Kind <= TypeKind.Float;
    public string Affinity => Kind switch { TypeKind.Str => "TEXT COLLATE NOCASE", TypeKind.Date => "TEXT", TypeKind.Dec or TypeKind.Float => "REAL", TypeKind.Bin => "BLOB", _ => "INTEGER" };

    static int Rank(TypeKind k) => k switch { TypeKind.Date => 10, TypeKind.Float => 9, TypeKind.Dec => 8, TypeKind.BigInt => 7, TypeKind.Int => 6, TypeKind.SmallInt => 5, TypeKind.TinyInt => 4, TypeKind.Bit => 3, TypeKind.Str => 2, TypeKind.Bin => 1, _ => 0 };

    // the result type of mixing two types (CASE branches, UNION, arithmetic), by SQL Server's precedence
    public static SqlType Max(SqlType a, SqlType b)
    {
        if (a.Kind == TypeKind.Null) return b;
        if (b.Kind == TypeKind.Null || a == b) return a;
        if (a.Kind == b.Kind)
        {
            if (a.Kind == TypeKind.Dec) return Dec(Math.Min(38, Math.Max(a.Precision - a.Scale, b.Precision - b.Scale) + Math.Max(a.Scale, b.Scale)), Math.Max(a.Scale, b.Scale));
            if (a.Kind == TypeKind.Str) return a.Len < 0 || b.Len < 0 ? NMax : a.Len >= b.Len ? a : b;
            return a;
        }
        if (a.IsInt && b.Kind == TypeKind.Dec || b.IsInt && a.Kind == TypeKind.Dec)
        {
            SqlType d = a.Kind == TypeKind.Dec ? a : b, i = a.Kind == TypeKind.Dec ? b : a;
            // Tinyint also widens as precision 5 here, whereas SQL Server treats tinyint as
            // decimal(3,0) when mixing it with a decimal.
            int ip = i.Kind == TypeKind.BigInt ? 19 : i.Kind == TypeKind.Int ? 10 : 5;
            return Dec(Math.Min(38, Math.Max(d.Precision - d.Scale, ip) + d.Scale), d.Scale);
        }
        return Rank(a.Kind) >= Rank(b.Kind) ? a : b;
    }

    public static SqlType From(DataTypeReference d)
    {
        if (d is not SqlDataTypeReference s)
        {
            string n = d.Name.BaseIdentifier.Value.ToLowerInvariant();
            if (n == "sysname") return Str(128, "nvarchar");
            throw new SqlErr(2715, $"Column, parameter, or variable: Cannot find data type {d.Name.BaseIdentifier.Value}.");
        }
        int Arg(int i, int def) => s.Parameters.Count > i ? (s.Parameters[i] is MaxLiteral ? -1 : int.Parse(s.Parameters[i].Value)) : def;
        string name = s.SqlDataTypeOption.ToString().ToLowerInvariant();
        switch (s.SqlDataTypeOption)
        {
            case SqlDataTypeOption.BigInt: return BigInt;
            case SqlDataTypeOption.Int: return Int;
            case SqlDataTypeOption.SmallInt: return SmallInt;
            case SqlDataTypeOption.TinyInt: return TinyInt;
            case SqlDataTypeOption.Bit: return Bit;
            case SqlDataTypeOption.Decimal: case SqlDataTypeOption.Numeric: return Dec(Arg(0, 18), Arg(1, 0), name);
            case SqlDataTypeOption.Money: return Dec(19, 4, name);
            case SqlDataTypeOption.SmallMoney: return Dec(10, 4, name);
            // Real shares the float kind, so its Bytes reads 8, whereas SQL Server stores real in
            // 4 bytes.
            case SqlDataTypeOption.Float: case SqlDataTypeOption.Real: return new SqlType(TypeKind.Float, name);
            // All four date types share one kind, stored as datetime text to milliseconds; SQL
            // Server keeps date without a time part and datetime2 to 100 nanoseconds.
            case SqlDataTypeOption.DateTime: case SqlDataTypeOption.SmallDateTime: case SqlDataTypeOption.Date: case SqlDataTypeOption.DateTime2:
                return new SqlType(TypeKind.Date, name);
            case SqlDataTypeOption.Char: case SqlDataTypeOption.VarChar: case SqlDataTypeOption.NChar: case SqlDataTypeOption.NVarChar:
                // No padding is applied, whereas SQL Server pads char and nchar values with
                // trailing spaces to their declared length.
                return Str(Arg(0, 1), name);
            // Sql_variant becomes an unbounded string here, whereas SQL Server keeps the base type
            // of each stored value.
            case SqlDataTypeOption.Text: case SqlDataTypeOption.NText: case SqlDataTypeOption.Sql_Variant: return Str(-1, name);
            // Uniqueidentifier is a 36-character string here, not SQL Server's 16-byte GUID.
            case SqlDataTypeOption.UniqueIdentifier: return Str(36, name);
            case SqlDataTypeOption.Binary: case SqlDataTypeOption.VarBinary: return new SqlType(TypeKind.Bin, name, Arg(0, 1));
            case SqlDataTypeOption.Image: return new SqlType(TypeKind.Bin, name, -1);
        }
        throw new SqlErr(2715, $"Column, parameter, or variable: data type {name} is not supported by the stand-in.");
    }

    // syscolumns.length in bytes
    public int Bytes => Kind switch
    {
        TypeKind.Str => Len < 0 ? -1 : Name.StartsWith("n") ? Len * 2 : Len,
        TypeKind.Bin => Len,
        TypeKind.Dec => Precision <= 9 ? 5 : Precision <= 19 ? 9 : Precision <= 28 ? 13 : 17,
        TypeKind.Bit or TypeKind.TinyInt => 1, TypeKind.SmallInt => 2, TypeKind.Int => 4, _ => 8
    };

    public byte XType => Name switch
    {
        "varchar" => 167, "nvarchar" => 231, "char" => 175, "nchar" => 239, "text" => 35, "ntext" => 99, "int" => 56, "bigint" => 127,
        "smallint" => 52, "tinyint" => 48, "bit" => 104, "decimal" => 106, "numeric" => 108, "money" => 60, "smallmoney" => 122,
        "float" => 62, "real" => 59, "datetime" => 61, "smalldatetime" => 58, "date" => 40, "datetime2" => 42,
        "uniqueidentifier" => 36, "varbinary" => 165, "binary" => 173, "image" => 34, _ => 98
    };
}

// value conversions; stored values are long, double, string (dates as yyyy-MM-dd HH:mm:ss.fff), byte[] or null
static class Values
{
    public static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly string[] Formats = { DateFormat, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
        "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyy/M/d H:mm:ss", "yyyy/M/d H:mm", "yyyy/M/d", "yyyy-M-d H:mm:ss", "yyyy-M-d", "yyyy.M.d", "yyyy.M.d H:mm:ss" };
    static readonly string[] DayFirst = { "d/M/yyyy H:mm:ss", "d/M/yyyy H:mm", "d/M/yyyy", "d.M.yyyy H:mm:ss", "d.M.yyyy H:mm", "d.M.yyyy" };

    public static object NullIfDbNull(object v) => v is DBNull ? null : v;

    public static bool TryDate(object v, out DateTime d)
    {
        d = default;
        if (v is DateTime x) { d = x; return true; }
        if (v is not string s) return false;
        s = s.Trim();
        bool pm = s.Contains("下午"), am = s.Contains("上午");
        if (pm || am) s = s.Replace("下午", "").Replace("上午", "").Replace("  ", " ") + (pm ? " PM" : " AM");
        return DateTime.TryParseExact(s, Formats, Invariant, DateTimeStyles.AllowWhiteSpaces, out d)
            || DateTime.TryParse(s, Invariant, DateTimeStyles.AllowWhiteSpaces, out d)
            || DateTime.TryParseExact(s, DayFirst, Invariant, DateTimeStyles.AllowWhiteSpaces, out d);
    }

    public static string DateText(object v)
    {
        v = NullIfDbNull(v);
        if (v == null) return null;
        if (v is string e && e.Trim() == "") return "1900-01-01 00:00:00.000";
        if (TryDate(v, out var d)) return d.ToString(DateFormat, Invariant);
        throw new SqlErr(241, "Conversion failed when converting date and/or time from character string.");
    }

    public static DateTime? ToDate(object v) => NullIfDbNull(v) == null ? null : DateTime.ParseExact(DateText(v), DateFormat, Invariant);

    public static string Str(object v) => NullIfDbNull(v) switch
    {
        null => null, string s => s, double d => d.ToString("0.############", Invariant), decimal m => m.ToString(Invariant),
        byte[] b => Encoding.Unicode.GetString(b), DateTime t => t.ToString(DateFormat, Invariant), var o => Convert.ToString(o, Invariant)
    };

    public static double Dbl(object v, string to = "float") => NullIfDbNull(v) switch
    {
        long l => l, double d => d, decimal m => (double)m, bool b => b ? 1 : 0,
        string s when double.TryParse(s.Trim(), NumberStyles.Float, Invariant, out var d) => d,
        var o => throw new SqlErr(8114, $"Error converting data type {(o is string ? "varchar" : "value")} '{o}' to {to}.")
    };

    public static long Lng(object v, string to = "int") => NullIfDbNull(v) switch
    {
        long l => l, double d => (long)d, decimal m => (long)m, bool b => b ? 1 : 0,
        string s when long.TryParse(s.Trim(), NumberStyles.Integer, Invariant, out var l) => l,
        var o => throw new SqlErr(245, $"Conversion failed when converting the varchar value '{o}' to data type {to}.")
    };

    public static decimal Dec(object v) => NullIfDbNull(v) switch
    {
        long l => l, double d => (decimal)d, decimal m => m,
        string s when decimal.TryParse(s.Trim(), NumberStyles.Float, Invariant, out var m) => m,
        var o => throw new SqlErr(8114, $"Error converting data type varchar to numeric.")
    };

    // a value converted to the storage form of type t (assignment to a variable or parameter)
    public static object To(object v, SqlType t)
    {
        v = NullIfDbNull(v);
        if (v == null) return null;
        switch (t.Kind)
        {
            case TypeKind.Bit: return v is string bs && bs.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1L : Lng(v, t.Name) != 0 ? 1L : 0L;
            case TypeKind.TinyInt: case TypeKind.SmallInt: case TypeKind.Int: case TypeKind.BigInt:
                return v is double or decimal ? (long)Math.Truncate(Dbl(v)) : Lng(v, t.Name);
            // Decimals are stored as doubles and their precision is never checked, so digits can
            // be lost and no overflow error is raised where SQL Server would raise one.
            case TypeKind.Dec: return (double)Math.Round(Dec(v), t.Scale, MidpointRounding.AwayFromZero);
            case TypeKind.Float: return Dbl(v);
            case TypeKind.Date: return DateText(v);
            case TypeKind.Str: var s = Str(v); return t.Len > 0 && s.Length > t.Len ? s.Substring(0, t.Len) : s;
            case TypeKind.Bin: return v as byte[] ?? Encoding.Unicode.GetBytes(Str(v));
        }
        return v;
    }

    // a value as SQLite binds it
    public static object Bind(object v) => NullIfDbNull(v) switch { null => DBNull.Value, bool b => b ? 1L : 0L, int i => (long)i, decimal m => (double)m, DateTime d => d.ToString(DateFormat, Invariant), var o => o };
}

// functions SQL Server has and SQLite lacks, registered on every connection
static class SqliteFunctions
{
    static string PartName(object p) => Values.Str(p).ToLowerInvariant();

    static DateTime Trunc(DateTime d, string p) => p switch
    {
        "year" or "yy" or "yyyy" => new DateTime(d.Year, 1, 1), "month" or "mm" or "m" => new DateTime(d.Year, d.Month, 1),
        "hour" or "hh" => d.Date.AddHours(d.Hour), "minute" or "mi" or "n" => d.Date.AddHours(d.Hour).AddMinutes(d.Minute),
        "second" or "ss" or "s" => d.AddTicks(-(d.Ticks % TimeSpan.TicksPerSecond)), "millisecond" or "ms" => d, _ => d.Date
    };

    public static object DateDiff(object part, object a, object b)
    {
        DateTime? x = Values.ToDate(a), y = Values.ToDate(b);
        if (x == null || y == null) return null;
        string p = PartName(part);
        DateTime u = Trunc(x.Value, p), w = Trunc(y.Value, p);
        return p switch
        {
            "year" or "yy" or "yyyy" => (long)(w.Year - u.Year),
            "quarter" or "qq" or "q" => (long)((w.Year * 4 + (w.Month - 1) / 3) - (u.Year * 4 + (u.Month - 1) / 3)),
            "month" or "mm" or "m" => (long)(w.Year * 12 + w.Month - u.Year * 12 - u.Month),
            "week" or "wk" or "ww" => (long)((w.AddDays(-(int)w.DayOfWeek) - u.AddDays(-(int)u.DayOfWeek)).TotalDays / 7),
            "hour" or "hh" => (long)(w - u).TotalHours, "minute" or "mi" or "n" => (long)(w - u).TotalMinutes,
            "second" or "ss" or "s" => (long)(w - u).TotalSeconds, "millisecond" or "ms" => (long)(w - u).TotalMilliseconds,
            _ => (long)(w - u).TotalDays
        };
    }

    public static object DateAdd(object part, object n, object d)
    {
        DateTime? x = Values.ToDate(d);
        if (x == null || Values.NullIfDbNull(n) == null) return null;
        long k = Values.Lng(n);
        DateTime r = PartName(part) switch
        {
            "year" or "yy" or "yyyy" => x.Value.AddYears((int)k), "quarter" or "qq" or "q" => x.Value.AddMonths(3 * (int)k),
            "month" or "mm" or "m" => x.Value.AddMonths((int)k), "week" or "wk" or "ww" => x.Value.AddDays(7 * k),
            "hour" or "hh" => x.Value.AddHours(k), "minute" or "mi" or "n" => x.Value.AddMinutes(k),
            "second" or "ss" or "s" => x.Value.AddSeconds(k), "millisecond" or "ms" => x.Value.AddMilliseconds(k), _ => x.Value.AddDays(k)
        };
        return r.ToString(Values.DateFormat, Values.Invariant);
    }

    public static object DatePart(object part, object d)
    {
        DateTime? x = Values.ToDate(d);
        if (x == null) return null;
        var v = x.Value;
        // Week and weekday always count Sunday as the first day here, whereas SQL Server follows
        // the session's SET DATEFIRST setting.
        return (long)(PartName(part) switch
        {
            "year" or "yy" or "yyyy" => v.Year, "quarter" or "qq" or "q" => (v.Month - 1) / 3 + 1, "month" or "mm" or "m" => v.Month,
            "dayofyear" or "dy" or "y" => v.DayOfYear, "week" or "wk" or "ww" => (v.DayOfYear + (int)new DateTime(v.Year, 1, 1).DayOfWeek - 1) / 7 + 1,
            "weekday" or "dw" => (int)v.DayOfWeek + 1, "hour" or "hh" => v.Hour, "minute" or "mi" or "n" => v.Minute,
            "second" or "ss" or "s" => v.Second, "millisecond" or "ms" => v.Millisecond, _ => v.Day
        });
    }

    // CONVERT(varchar, datetime, style)
    public static object ConvDate(object d, object style)
    {
        DateTime? x = Values.ToDate(d);
        if (x == null) return null;
        // An unknown style falls back to the style 0 layout here, where SQL Server raises an
        // error; that layout also zero-pads the day, which SQL Server pads with a space.
        string f = Values.Lng(style) switch
        {
            1 => "MM/dd/yy", 101 => "MM/dd/yyyy", 2 => "yy.MM.dd", 102 => "yyyy.MM.dd", 3 => "dd/MM/yy", 103 => "dd/MM/yyyy",
            8 or 108 => "HH:mm:ss", 11 => "yy/MM/dd", 111 => "yyyy/MM/dd", 12 => "yyMMdd", 112 => "yyyyMMdd", 23 => "yyyy-MM-dd",
            20 or 120 => "yyyy-MM-dd HH:mm:ss", 21 or 121 => Values.DateFormat, 126 => "yyyy-MM-ddTHH:mm:ss.fff", _ => "MMM dd yyyy h:mmtt"
        };
        return x.Value.ToString(f, Values.Invariant);
    }

    public static object Len(object s) => Values.NullIfDbNull(s) == null ? null : (long)Values.Str(s).TrimEnd(' ').Length;

    public static object CharIndex(object find, object s, object start)
    {
        if (Values.NullIfDbNull(find) == null || Values.NullIfDbNull(s) == null) return null;
        int st = Math.Max(1, (int)(Values.NullIfDbNull(start) == null ? 1 : Values.Lng(start)));
        string h = Values.Str(s), f = Values.Str(find);
        if (st > h.Length || f.Length == 0) return 0L;
        // Matching is always ordinal and case-insensitive here, whereas SQL Server compares by the
        // collation in effect.
        return (long)(h.IndexOf(f, st - 1, StringComparison.OrdinalIgnoreCase) + 1);
    }

    public static object Left(object s, object n)
    {
        if (Values.NullIfDbNull(s) == null || Values.NullIfDbNull(n) == null) return null;
        string x = Values.Str(s); long k = Values.Lng(n);
        if (k < 0) throw new SqlErr(536, "Invalid length parameter passed to the left function.");
        return x.Substring(0, (int)Math.Min(k, x.Length));
    }

    public static object Right(object s, object n)
    {
        if (Values.NullIfDbNull(s) == null || Values.NullIfDbNull(n) == null) return null;
        string x = Values.Str(s); long k = Values.Lng(n);
        if (k < 0) throw new SqlErr(536, "Invalid length parameter passed to the right function.");
        return x.Substring(x.Length - (int)Math.Min(k, x.Length));
    }

    public static object Xml(object s) => Values.NullIfDbNull(s) == null ? null : Values.Str(s).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\r", "&#x0D;");

    public static void Register(SqliteConnection c)
    {
        c.CreateFunction("getdate", () => DateTime.Now.ToString(Values.DateFormat, Values.Invariant), false);
        c.CreateFunction("getutcdate", () => DateTime.UtcNow.ToString(Values.DateFormat, Values.Invariant), false);
        c.CreateFunction<object, object>("dt", v => Values.DateText(v), true);
        c.CreateFunction<object, object>("year", v => (long?)Values.ToDate(v)?.Year, true);
        c.CreateFunction<object, object>("month", v => (long?)Values.ToDate(v)?.Month, true);
        c.CreateFunction<object, object>("day", v => (long?)Values.ToDate(v)?.Day, true);
        c.CreateFunction<object, object, object, object>("datediff", DateDiff, true);
        c.CreateFunction<object, object, object, object>("dateadd", DateAdd, true);
        c.CreateFunction<object, object, object>("datepart", DatePart, true);
        c.CreateFunction<object, object, object>("convdate", ConvDate, true);
        c.CreateFunction<object, object>("len", Len, true);
        c.CreateFunction<object, object, object>("charindex", (a, b) => CharIndex(a, b, null), true);
        c.CreateFunction<object, object, object, object>("charindex", CharIndex, true);
        c.CreateFunction<object, object, object>("tsql_left", Left, true);
        c.CreateFunction<object, object, object>("tsql_right", Right, true);
        c.CreateFunction<object, object>("xmlesc", Xml, true);
        // Math.Round accepts only 0 to 15 digits and returns a double, so a negative length such
        // as ROUND(123.45, -1), which SQL Server allows, throws here, and the input's type is not
        // kept.
        c.CreateFunction<object, object, object>("tsql_round", (v, n) => Values.NullIfDbNull(v) == null ? null : Math.Round(Values.Dbl(v), (int)Values.Lng(n), MidpointRounding.AwayFromZero), true);
    }
}
