// The SQLite file behind the stand-in, with the T-SQL functions, collation and LIKE that the
// translated statements call.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Banco
{
    public static string Arquivo;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly ConcurrentDictionary<string, Regex> Padroes = new ConcurrentDictionary<string, Regex>();

    public static SqliteConnection Abrir()
    {
        var c = new SqliteConnection("Data Source=" + Arquivo + ";Pooling=False;Default Timeout=30");
        c.Open();
        Registrar(c);
        using (var cmd = c.CreateCommand())
        {
            cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA busy_timeout=30000;";
            cmd.ExecuteNonQuery();
        }
        return c;
    }

    /// <summary>Runs db/schema.sql (batches separated by GO) into a new database file.</summary>
    public static void CriarEsquema(string esquema)
    {
        using var executor = new Executor(null);
        foreach (string lote in Regex.Split(esquema, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            if (string.IsNullOrWhiteSpace(lote)) continue;
            var erro = executor.ExecutarLote(lote, null, new Saida());
            if (erro != null)
            {
                File.Delete(Arquivo);
                throw new InvalidOperationException("db/schema.sql, linha " + erro.Linha + ": " + erro.Message);
            }
        }
    }

    static object V(object o) => o is DBNull ? null : o;

    /// <summary>Errors raised inside a function reach the client with their SQL Server number.</summary>
    static T Sql<T>(Func<T> f)
    {
        try { return f(); }
        catch (ErroSql e) { throw new InvalidOperationException("#" + e.Numero + "#" + e.Message); }
    }

    static void Registrar(SqliteConnection c)
    {
        // Compares ordinally, ignoring case, so accents and linguistic order are not applied and
        // "É" sorts after "Z". SQL Server's accent-sensitive Latin collations place it next to
        // "E".
        c.CreateCollation("CI", (a, b) => string.Compare(a.TrimEnd(), b.TrimEnd(), StringComparison.OrdinalIgnoreCase));
        c.CreateFunction("getdate", () => DateTime.Now.ToString(Converter.FormatoData, Inv), false);
        c.CreateFunction<object, object>("dt", x => Sql<object>(() => V(x) == null ? null : Converter.Data(x).ToString(Converter.FormatoData, Inv)), true);
        c.CreateFunction<object, object>("numi", x => Sql<object>(() => Converter.Numero(V(x), true)), true);
        c.CreateFunction<object, object>("numd", x => Sql<object>(() => Converter.Numero(V(x), false)), true);
        c.CreateFunction("convert_", (string tipo, object x, object estilo, string origem) => Sql(() => Converter_(tipo, V(x), V(estilo), origem)), true);
        c.CreateFunction("dateadd", (string parte, object n, object d) => Sql(() => V(n) == null || V(d) == null ? null : SomarData(parte, Convert.ToInt64(Converter.Numero(V(n), true)), Converter.Data(d)).ToString(Converter.FormatoData, Inv)), true);
        c.CreateFunction("datediff", (string parte, object a, object b) => Sql(() => V(a) == null || V(b) == null ? (object)null : DiferencaData(parte, Converter.Data(a), Converter.Data(b))), true);
        c.CreateFunction("len_", (object x) => V(x) == null ? (object)null : (long)Texto(x).TrimEnd(' ').Length, true);
        // LIKE is always case-insensitive here, whatever the column's collation. In SQL Server, a
        // case-sensitive collation makes LIKE case-sensitive.
        c.CreateFunction("like", (object p, object v) => V(p) == null || V(v) == null ? (object)null : Padrao(Texto(p), null).IsMatch(Texto(v)) ? 1L : 0L, true);
        c.CreateFunction("like", (object p, object v, string e) => V(p) == null || V(v) == null ? (object)null : Padrao(Texto(p), e).IsMatch(Texto(v)) ? 1L : 0L, true);
    }

    static string Texto(object x) => x switch { double d => d.ToString("0.############", Inv), byte[] b => Encoding.UTF8.GetString(b), _ => Convert.ToString(x, Inv) };

    /// <summary>T-SQL LIKE: %, _, [set], [^set], optional escape; case-insensitive.</summary>
    static Regex Padrao(string padrao, string escape) => Padroes.GetOrAdd(padrao + "\u0001" + escape, _ =>
    {
        var sb = new StringBuilder("^");
        for (int i = 0; i < padrao.Length; i++)
        {
            char c = padrao[i];
            if (escape != null && escape.Length == 1 && c == escape[0] && i + 1 < padrao.Length) sb.Append(Regex.Escape(padrao[++i].ToString()));
            else if (c == '%') sb.Append(".*");
            else if (c == '_') sb.Append('.');
            else if (c == '[' && padrao.IndexOf(']', i + 1) > i + 1)
            {
                int fim = padrao.IndexOf(']', i + 1);
                string conjunto = padrao.Substring(i + 1, fim - i - 1);
                sb.Append('[').Append(conjunto.StartsWith("^") ? "^" + conjunto.Substring(1).Replace("\\", "\\\\") : conjunto.Replace("\\", "\\\\")).Append(']');
                i = fim;
            }
            else sb.Append(Regex.Escape(c.ToString()));
        }
        return new Regex(sb.Append("$").ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
    });

    static readonly Dictionary<int, string> EstilosData = new Dictionary<int, string>
    {
        [1] = "MM/dd/yy", [101] = "MM/dd/yyyy", [3] = "dd/MM/yy", [103] = "dd/MM/yyyy", [4] = "dd.MM.yy", [104] = "dd.MM.yyyy",
        [5] = "dd-MM-yy", [105] = "dd-MM-yyyy", [8] = "HH:mm:ss", [108] = "HH:mm:ss", [10] = "MM-dd-yy", [110] = "MM-dd-yyyy",
        [12] = "yyMMdd", [112] = "yyyyMMdd", [14] = "HH:mm:ss:fff", [114] = "HH:mm:ss:fff", [20] = "yyyy-MM-dd HH:mm:ss",
        [120] = "yyyy-MM-dd HH:mm:ss", [21] = Converter.FormatoData, [121] = Converter.FormatoData, [23] = "yyyy-MM-dd",
        [126] = "yyyy-MM-ddTHH:mm:ss.fff", [0] = "MMM dd yyyy h:mmtt", [100] = "MMM dd yyyy h:mmtt"
    };

    /// <summary>CONVERT/CAST: target type, value, style, and the value's own type.</summary>
    static object Converter_(string tipo, object x, object estilo, string origem)
    {
        if (x == null) return null;
        var t = TipoSql.De(tipo);
        var o = TipoSql.De(origem);
        int? st = estilo == null ? null : (int?)Convert.ToInt32(estilo, Inv);
        try
        {
            switch (t.Grupo)
            {
                case Grupo.Texto:
                    {
                        string s;
                        if (o?.Grupo == Grupo.Data || o?.Grupo == Grupo.Hora || (st != null && EstilosData.ContainsKey(st.Value) && Converter.TentarData(x, out _)))
                        {
                            string formato = EstilosData.TryGetValue(st ?? 0, out var fm) ? fm : EstilosData[0];
                            if (st == null && o?.Nome == "date") formato = "yyyy-MM-dd";
                            s = Converter.Data(x).ToString(formato, Inv);
                        }
                        else if (o?.Grupo == Grupo.Decimal && x is not string)
                            s = Convert.ToDouble(x, Inv).ToString("F" + o.Escala, Inv);
                        else s = Texto(x);
                        return t.Tamanho > 0 && s.Length > t.Tamanho ? s.Substring(0, t.Tamanho) : s;
                    }
                case Grupo.Data:
                    {
                        DateTime d;
                        if (x is string s && st != null && EstilosData.TryGetValue(st.Value, out var fm)
                            && DateTime.TryParseExact(s.Trim(), fm, Inv, DateTimeStyles.None, out var lida)) d = lida;
                        else d = Converter.Data(x);
                        return t.Nome == "date" ? d.ToString("yyyy-MM-dd", Inv) : d.ToString(Converter.FormatoData, Inv);
                    }
                case Grupo.Inteiro:
                    return Convert.ToInt64(Converter.Para(TipoSql.De("bigint"), x is string ? Converter.Numero(x, !(x is string s2 && s2.Contains('.'))) : x), Inv);
                case Grupo.Bit:
                    return (bool)Converter.Para(t, x) ? 1L : 0L;
                case Grupo.Decimal:
                    // Decimal results are rounded doubles here, so they carry double precision.
                    // SQL Server's decimal arithmetic is exact.
                    return Math.Round(Convert.ToDouble(x is string ? Converter.Numero(x, false) : x, Inv), t.Escala, MidpointRounding.AwayFromZero);
                case Grupo.Flutuante:
                    return Convert.ToDouble(x is string ? Converter.Numero(x, false) : x, Inv);
                default:
                    return Converter.ParaSqlite(Converter.Para(t, x), t);
            }
        }
        catch (FormatException) { throw new ErroSql(245, "Conversion failed when converting the value '" + Texto(x) + "' to data type " + t.Nome + "."); }
    }

    /// <summary>
    /// SQL Server also accepts iso_week, microsecond, nanosecond and tzoffset. Here those raise
    /// error 155.
    /// </summary>
    public static string NormalizarParte(string parte) => parte.ToLowerInvariant() switch
    {
        "yy" or "yyyy" or "year" => "year",
        "qq" or "q" or "quarter" => "quarter",
        "mm" or "m" or "month" => "month",
        "dy" or "y" or "dayofyear" => "dayofyear",
        "dd" or "d" or "day" => "day",
        "wk" or "ww" or "week" => "week",
        "dw" or "w" or "weekday" => "weekday",
        "hh" or "hour" => "hour",
        "mi" or "n" or "minute" => "minute",
        "ss" or "s" or "second" => "second",
        "ms" or "millisecond" => "millisecond",
        var p => throw new ErroSql(155, "'" + p + "' is not a recognized datepart option.", 15)
    };

    static DateTime SomarData(string parte, long n, DateTime d) => parte switch
    {
        "year" => d.AddYears((int)n),
        "quarter" => d.AddMonths((int)n * 3),
        "month" => d.AddMonths((int)n),
        "week" => d.AddDays(n * 7),
        "hour" => d.AddHours(n),
        "minute" => d.AddMinutes(n),
        "second" => d.AddSeconds(n),
        "millisecond" => d.AddMilliseconds(n),
        _ => d.AddDays(n)
    };

    static long DiferencaData(string parte, DateTime a, DateTime b) => parte switch
    {
        "year" => b.Year - a.Year,
        "quarter" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3,
        "month" => (b.Year - a.Year) * 12 + b.Month - a.Month,
        "week" => ((long)(b.Date - a.Date).TotalDays + (int)a.DayOfWeek - (int)b.DayOfWeek) / 7,
        "hour" => (long)(Truncar(b, TimeSpan.TicksPerHour) - Truncar(a, TimeSpan.TicksPerHour)).TotalHours,
        "minute" => (long)(Truncar(b, TimeSpan.TicksPerMinute) - Truncar(a, TimeSpan.TicksPerMinute)).TotalMinutes,
        "second" => (long)(Truncar(b, TimeSpan.TicksPerSecond) - Truncar(a, TimeSpan.TicksPerSecond)).TotalSeconds,
        "millisecond" => (long)(b - a).TotalMilliseconds,
        _ => (long)(b.Date - a.Date).TotalDays
    };

    static DateTime Truncar(DateTime d, long ticks) => new DateTime(d.Ticks / ticks * ticks);
}
