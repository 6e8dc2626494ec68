// SQL Server types as the stand-in keeps them: declared in SQLite with their T-SQL names, so
// results go back to the client with the type that db/schema.sql gives each column.
using System.Globalization;

namespace SqlServerStandIn;

enum Grupo { Nulo, Inteiro, Bit, Decimal, Flutuante, Data, Hora, Texto, Binario, Guid }

sealed class TipoSql
{
    public string Nome;
    public int Tamanho, Precisao, Escala;
    public Grupo Grupo;

    public static readonly TipoSql Nulo = new TipoSql { Nome = "null", Grupo = Grupo.Nulo };
    static readonly string[] Ordem = { "binary", "varbinary", "char", "varchar", "nchar", "nvarchar", "uniqueidentifier", "image", "text", "ntext", "bit", "tinyint", "smallint", "int", "bigint", "smallmoney", "money", "decimal", "real", "float", "time", "date", "smalldatetime", "datetime", "datetime2" };

    /// <summary>Parses a declared type such as "decimal(18,2)", "nvarchar(max)" or "INTEGER".</summary>
    public static TipoSql De(string declarado)
    {
        string s = (declarado ?? "").Trim().ToLowerInvariant();
        int p = s.IndexOf('(');
        string nome = (p < 0 ? s : s.Substring(0, p)).Trim();
        var args = p < 0 ? Array.Empty<string>() : s.Substring(p + 1).TrimEnd(')').Split(',').Select(a => a.Trim()).ToArray();
        int Arg(int i, int padrao) => i < args.Length ? (args[i] == "max" ? -1 : int.Parse(args[i])) : padrao;
        var t = new TipoSql();
        switch (nome)
        {
            case "integer": case "int": t.Nome = "int"; t.Grupo = Grupo.Inteiro; break;
            case "bigint": case "smallint": case "tinyint": t.Nome = nome; t.Grupo = Grupo.Inteiro; break;
            case "bit": t.Nome = nome; t.Grupo = Grupo.Bit; break;
            case "decimal": case "numeric": t.Nome = "decimal"; t.Grupo = Grupo.Decimal; t.Precisao = Arg(0, 18); t.Escala = Arg(1, 0); break;
            case "money": t.Nome = nome; t.Grupo = Grupo.Decimal; t.Precisao = 19; t.Escala = 4; break;
            case "smallmoney": t.Nome = nome; t.Grupo = Grupo.Decimal; t.Precisao = 10; t.Escala = 4; break;
            // The precision argument is ignored, so float(24) stays float, whereas SQL Server
            // treats float(1) to float(24) as real.
            case "float": case "real": t.Nome = nome; t.Grupo = Grupo.Flutuante; break;
            // datetimeoffset is kept as datetime2 here, so its offset is lost, whereas SQL Server
            // keeps it as a type of its own.
            case "date": case "datetime": case "datetime2": case "smalldatetime": case "datetimeoffset": t.Nome = nome == "datetimeoffset" ? "datetime2" : nome; t.Grupo = Grupo.Data; break;
            case "time": t.Nome = nome; t.Grupo = Grupo.Hora; break;
            case "char": case "varchar": case "nchar": case "nvarchar": t.Nome = nome; t.Grupo = Grupo.Texto; t.Tamanho = Arg(0, 1); break;
            case "text": case "ntext": case "sysname": case "xml": t.Nome = nome == "sysname" ? "nvarchar" : nome; t.Grupo = Grupo.Texto; t.Tamanho = nome == "sysname" ? 128 : -1; break;
            case "binary": case "varbinary": t.Nome = nome; t.Grupo = Grupo.Binario; t.Tamanho = Arg(0, 1); break;
            case "image": case "blob": t.Nome = "image"; t.Grupo = Grupo.Binario; t.Tamanho = -1; break;
            case "uniqueidentifier": t.Nome = nome; t.Grupo = Grupo.Guid; break;
            case "null": return Nulo;
            default: return null;
        }
        return t;
    }

    /// <summary>
    /// The scale is capped at 18 here, whereas SQL Server allows any scale up to the precision.
    /// </summary>
    public static TipoSql Decimal(int precisao, int escala) => new TipoSql { Nome = "decimal", Grupo = Grupo.Decimal, Precisao = Math.Min(38, precisao), Escala = Math.Min(escala, 18) };

    public bool Numerico => Grupo is Grupo.Inteiro or Grupo.Bit or Grupo.Decimal or Grupo.Flutuante;

    public override string ToString() => Grupo switch
    {
        Grupo.Decimal when Nome == "decimal" => "decimal(" + Precisao + "," + Escala + ")",
        Grupo.Texto or Grupo.Binario when Nome is "char" or "varchar" or "nchar" or "nvarchar" or "binary" or "varbinary" => Nome + "(" + Tamanho + ")",
        _ => Nome
    };

    /// <summary>SQL Server's data type precedence: the higher of two operand types.</summary>
    public static TipoSql Maior(TipoSql a, TipoSql b)
    {
        if (a == null || a.Grupo == Grupo.Nulo) return b ?? a;
        if (b == null || b.Grupo == Grupo.Nulo) return a;
        if (a.Grupo == Grupo.Decimal && b.Grupo == Grupo.Decimal)
            return Decimal(Math.Max(a.Precisao - a.Escala, b.Precisao - b.Escala) + Math.Max(a.Escala, b.Escala), Math.Max(a.Escala, b.Escala));
        if (a.Grupo == Grupo.Texto && b.Grupo == Grupo.Texto && a.Nome == b.Nome)
            return a.Tamanho < 0 || (b.Tamanho >= 0 && a.Tamanho >= b.Tamanho) ? a : b;
        return Array.IndexOf(Ordem, a.Nome) >= Array.IndexOf(Ordem, b.Nome) ? a : b;
    }
}

/// <summary>Values between SQLite, T-SQL semantics and TDS.</summary>
static class Converter
{
    public const string FormatoData = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] Formatos = { FormatoData, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss.FFFFFFF" };

    /// <summary>A .NET value as SQLite stores it (dates as ISO text, decimals as REAL).</summary>
    public static object ParaSqlite(object v, TipoSql t = null) => v switch
    {
        null => DBNull.Value,
        DateTime d => t?.Nome == "date" ? d.ToString("yyyy-MM-dd", Inv) : d.ToString(FormatoData, Inv),
        DateTimeOffset d => d.DateTime.ToString(FormatoData, Inv),
        TimeSpan h => h.ToString(@"hh\:mm\:ss\.fff", Inv),
        decimal m => (double)m,
        bool b => b ? 1L : 0L,
        Guid g => g.ToString().ToUpperInvariant(),
        _ => v
    };

    public static bool TentarData(object v, out DateTime data)
    {
        data = default;
        switch (v)
        {
            case DateTime d: data = d; return true;
            case long n: data = new DateTime(1900, 1, 1).AddDays(n); return true;
            case double n: data = new DateTime(1900, 1, 1).AddDays(n); return true;
            case string s:
                s = s.Trim();
                return DateTime.TryParseExact(s, Formatos, Inv, DateTimeStyles.None, out data) || DateTime.TryParse(s, Inv, DateTimeStyles.None, out data);
        }
        return false;
    }

    public static DateTime Data(object v)
    {
        if (TentarData(v, out var d)) return d;
        throw new ErroSql(241, "Conversion failed when converting date and/or time from character string.");
    }

    /// <summary>Text to number as SQL Server converts it: "" is 0 for integers; anything else non-numeric fails.</summary>
    public static object Numero(object v, bool inteiro)
    {
        switch (v)
        {
            case null: case DBNull: return null;
            case long or double: return v;
            case byte[]: throw new ErroSql(245, "Conversion failed when converting a binary value to a number.");
        }
        string s = Convert.ToString(v, Inv).Trim();
        if (s.Length == 0)
        {
            if (inteiro) return 0L;
            throw new ErroSql(8114, "Error converting data type nvarchar to numeric.");
        }
        if (long.TryParse(s, NumberStyles.AllowLeadingSign, Inv, out long l)) return l;
        if (double.TryParse(s, NumberStyles.Float, Inv, out double d) && !inteiro) return d;
        // The message always names nvarchar and int, whereas SQL Server names the actual source
        // and target types.
        if (inteiro) throw new ErroSql(245, "Conversion failed when converting the nvarchar value '" + s + "' to data type int.");
        throw new ErroSql(8114, "Error converting data type nvarchar to numeric.");
    }

    /// <summary>A value from SQLite in the CLR type that TDS sends for the column type.</summary>
    public static object Para(TipoSql t, object v)
    {
        if (v == null || v is DBNull) return null;
        switch (t.Grupo)
        {
            case Grupo.Inteiro:
                {
                    long n = v is string ? Convert.ToInt64(Numero(v, true)) : v is double d ? (long)Math.Truncate(d) : Convert.ToInt64(v, Inv);
                    // A smallint or tinyint out of range throws .NET's OverflowException here
                    // rather than an ErroSql, whereas SQL Server reports an arithmetic overflow
                    // error.
                    return t.Nome switch
                    {
                        "bigint" => n,
                        "smallint" => (object)checked((short)n),
                        "tinyint" => checked((byte)n),
                        _ => n < int.MinValue || n > int.MaxValue ? throw new ErroSql(8115, "Arithmetic overflow error converting expression to data type int.") : (int)n
                    };
                }
            case Grupo.Bit:
                // Text other than "1" or "true" becomes false, so '2' is false and 'abc' raises no
                // error, whereas SQL Server gives 1 for any non-zero number and fails on
                // non-numeric text.
                return v is string s0 ? (s0.Trim() == "1" || s0.Trim().Equals("true", StringComparison.OrdinalIgnoreCase)) : Convert.ToDouble(v, Inv) != 0;
            case Grupo.Decimal:
                return v is string s1 ? Convert.ToDecimal(Numero(s1, false), Inv) : Convert.ToDecimal(v, Inv);
            case Grupo.Flutuante:
                return v is string s2 ? Convert.ToDouble(Numero(s2, false), Inv) : Convert.ToDouble(v, Inv);
            case Grupo.Data:
                return t.Nome == "date" ? Data(v).Date : Data(v);
            case Grupo.Hora:
                return v.ToString();
            case Grupo.Binario:
                // Text becomes its UTF-8 bytes, whereas SQL Server converts nvarchar to varbinary
                // as its UTF-16 bytes.
                return v as byte[] ?? System.Text.Encoding.UTF8.GetBytes(Convert.ToString(v, Inv));
            case Grupo.Guid:
                return Guid.Parse(v.ToString());
            default:
                return v switch
                {
                    double d => d.ToString("0.############", Inv),
                    byte[] b => System.Text.Encoding.UTF8.GetString(b),
                    _ => Convert.ToString(v, Inv)
                };
        }
    }

    /// <summary>The column type of a result that the T-SQL could not tell, from its values.</summary>
    public static TipoSql PorValores(IEnumerable<object> valores)
    {
        var v = valores.FirstOrDefault(x => x != null && x is not DBNull);
        return v switch
        {
            long => valores.All(x => x is not long l || (l >= int.MinValue && l <= int.MaxValue)) ? TipoSql.De("int") : TipoSql.De("bigint"),
            double => TipoSql.De("float"),
            byte[] => TipoSql.De("varbinary(max)"),
            _ => TipoSql.De("nvarchar(4000)")
        };
    }
}

/// <summary>An error sent to the client as SQL Server would (number, class 16, message).</summary>
sealed class ErroSql : Exception
{
    public readonly int Numero;
    public readonly byte Classe;
    public int Linha;
    public ErroSql(int numero, string mensagem, byte classe = 16) : base(mensagem) { Numero = numero; Classe = classe; }
}

sealed class Variavel
{
    public TipoSql Tipo;
    public object Valor;
    public Variavel(TipoSql tipo, object valor) { Tipo = tipo; Valor = valor; }
}
