// TDS token stream written back to the client.
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Builds one response as a byte buffer of TDS tokens, and Finalizar makes sure its last DONE does
/// not carry the more flag. Unlike a real SQL Server, any column in the date group other than date
/// is described and sent as datetime. Decimals always take the 17-byte length whatever their
/// precision. Errors and infos always name the server PRINCIPAL and give an empty procedure name.
/// </summary>
sealed class Saida
{
    public const byte TokenDone = 0xFD, TokenDoneProc = 0xFE, TokenDoneInProc = 0xFF;
    public const int DoneMais = 0x1, DoneErro = 0x2, DoneContagem = 0x10, DoneAtencao = 0x20;
    public const int CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;
    /// <summary>SQL_Latin1_General_CP1_CI_AS.</summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    readonly MemoryStream ms = new MemoryStream();
    readonly BinaryWriter w;
    int ultimoDone = -1;

    public Saida() { w = new BinaryWriter(ms, Encoding.Unicode); }

    public byte[] ToArray() => ms.ToArray();
    public void Bytes(byte[] b) => w.Write(b);

    void BVarchar(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
    void UsVarchar(string s) { w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte tipo, string novo, string antigo)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(3 + 2 * (novo.Length + antigo.Length)));
        w.Write(tipo); BVarchar(novo); BVarchar(antigo);
    }

    public void EnvChangeBytes(byte tipo, byte[] novo, byte[] antigo)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(3 + novo.Length + antigo.Length));
        w.Write(tipo);
        w.Write((byte)novo.Length); w.Write(novo);
        w.Write((byte)antigo.Length); w.Write(antigo);
    }

    public void LoginAck()
    {
        const string nome = "Microsoft SQL Server";
        w.Write((byte)0xAD);
        // The login acknowledgement always reports the same fixed program name and version bytes,
        // whatever the client requested.
        w.Write((ushort)(1 + 4 + 1 + 2 * nome.Length + 4));
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarchar(nome);
        w.Write(new byte[] { 16, 0, 0x10, 0x00 });
    }

    public void Done(byte token, int status, int comando, long linhas)
    {
        ultimoDone = (int)ms.Position;
        w.Write(token); w.Write((ushort)status); w.Write((ushort)comando); w.Write(linhas);
    }

    /// <summary>The last DONE of a response must not carry DONE_MORE; adds one when needed.</summary>
    public void Finalizar(byte token)
    {
        if (ultimoDone >= 0 && ultimoDone == ms.Position - 13 && ms.GetBuffer()[ultimoDone] == token)
        {
            ms.GetBuffer()[ultimoDone + 1] &= unchecked((byte)~DoneMais);
            return;
        }
        Done(token, 0, 0, 0);
    }

    public void Erro(int numero, byte classe, byte estado, string mensagem, int linha) => Mensagem(0xAA, numero, classe, estado, mensagem, linha);
    public void Info(int numero, byte classe, string mensagem, int linha) => Mensagem(0xAB, numero, classe, 1, mensagem, linha);

    void Mensagem(byte token, int numero, byte classe, byte estado, string mensagem, int linha)
    {
        const string servidor = "PRINCIPAL";
        w.Write(token);
        w.Write((ushort)(4 + 1 + 1 + 2 + 2 * mensagem.Length + 1 + 2 * servidor.Length + 1 + 4));
        w.Write(numero); w.Write(estado); w.Write(classe);
        UsVarchar(mensagem); BVarchar(servidor); BVarchar(""); w.Write(linha);
    }

    public void ReturnStatus(int valor) { w.Write((byte)0x79); w.Write(valor); }

    /// <summary>One result set: COLMETADATA and a ROW per line, values already in the column types.</summary>
    public void Resultado(IList<Coluna> colunas, List<object[]> linhas)
    {
        foreach (var c in colunas)
            c.Longo = c.Tipo.Grupo == Grupo.Texto ? linhas.Any(l => l[colunas.IndexOf(c)] is string s && s.Length > 4000)
                    : c.Tipo.Grupo == Grupo.Binario && linhas.Any(l => l[colunas.IndexOf(c)] is byte[] b && b.Length > 8000);
        w.Write((byte)0x81);
        w.Write((ushort)colunas.Count);
        foreach (var c in colunas)
        {
            w.Write(0); w.Write((ushort)0x09);
            TipoInfo(c);
            BVarchar(c.Nome);
        }
        foreach (var linha in linhas)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < colunas.Count; i++) ValorColuna(colunas[i], linha[i]);
        }
    }

    void TipoInfo(Coluna c)
    {
        var t = c.Tipo;
        switch (t.Nome)
        {
            case "int": w.Write((byte)0x26); w.Write((byte)4); break;
            case "bigint": w.Write((byte)0x26); w.Write((byte)8); break;
            case "smallint": w.Write((byte)0x26); w.Write((byte)2); break;
            case "tinyint": w.Write((byte)0x26); w.Write((byte)1); break;
            case "bit": w.Write((byte)0x68); w.Write((byte)1); break;
            case "float": w.Write((byte)0x6D); w.Write((byte)8); break;
            case "real": w.Write((byte)0x6D); w.Write((byte)4); break;
            case "date": w.Write((byte)0x28); break;
            case "uniqueidentifier": w.Write((byte)0x24); w.Write((byte)16); break;
            default:
                switch (t.Grupo)
                {
                    case Grupo.Decimal: w.Write((byte)0x6A); w.Write((byte)17); w.Write((byte)t.Precisao); w.Write((byte)t.Escala); break;
                    case Grupo.Data: w.Write((byte)0x6F); w.Write((byte)8); break;
                    case Grupo.Binario: w.Write((byte)0xA5); w.Write((ushort)(c.Longo ? 0xFFFF : 8000)); break;
                    default: w.Write((byte)0xE7); w.Write((ushort)(c.Longo ? 0xFFFF : 8000)); w.Write(Collation); break;
                }
                break;
        }
    }

    void ValorColuna(Coluna c, object v)
    {
        var t = c.Tipo;
        bool plp = c.Longo;
        if (v == null)
        {
            if (plp) w.Write(ulong.MaxValue);
            else if (t.Grupo == Grupo.Texto || t.Grupo == Grupo.Binario) w.Write((ushort)0xFFFF);
            else w.Write((byte)0);
            return;
        }
        switch (v)
        {
            case int i: w.Write((byte)4); w.Write(i); return;
            case long l: w.Write((byte)8); w.Write(l); return;
            case short s: w.Write((byte)2); w.Write(s); return;
            case byte b: w.Write((byte)1); w.Write(b); return;
            case bool b: w.Write((byte)1); w.Write((byte)(b ? 1 : 0)); return;
            case double d: w.Write((byte)8); w.Write(d); return;
            case float f: w.Write((byte)4); w.Write(f); return;
            case Guid g: w.Write((byte)16); w.Write(g.ToByteArray()); return;
            case decimal m:
                {
                    decimal inteiro = Math.Round(m, t.Escala, MidpointRounding.AwayFromZero);
                    for (int i = 0; i < t.Escala; i++) inteiro *= 10;
                    int[] bits = decimal.GetBits(decimal.Truncate(inteiro));
                    w.Write((byte)17); w.Write((byte)(m < 0 ? 0 : 1));
                    w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0);
                    return;
                }
            case DateTime dt when t.Nome == "date":
                {
                    int dias = (int)(dt.Date - DateTime.MinValue).TotalDays;
                    w.Write((byte)3); w.Write((byte)dias); w.Write((byte)(dias >> 8)); w.Write((byte)(dias >> 16));
                    return;
                }
            case DateTime dt:
                w.Write((byte)8);
                w.Write((int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays);
                w.Write((uint)Math.Round(dt.TimeOfDay.TotalMilliseconds * 3 / 10));
                return;
        }
        byte[] dados = v as byte[] ?? Encoding.Unicode.GetBytes(v.ToString());
        if (plp)
        {
            w.Write((ulong)dados.Length);
            if (dados.Length > 0) { w.Write(dados.Length); w.Write(dados); }
            w.Write(0);
        }
        else
        {
            w.Write((ushort)dados.Length); w.Write(dados);
        }
    }
}

sealed class Coluna
{
    public string Nome;
    public TipoSql Tipo;
    public bool Longo;
    public Coluna(string nome, TipoSql tipo) { Nome = nome; Tipo = tipo; }
}
