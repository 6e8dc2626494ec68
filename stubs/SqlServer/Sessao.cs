// TDS 7.4 session of the SQL Server stand-in: PRELOGIN (no encryption), LOGIN7, SQL batches,
// RPC sp_executesql, transaction-manager requests and attention.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Serves one client connection until it closes or fails. Each whole TDS message is read, answered
/// in a fresh Saida buffer, and split into response packets of the size agreed at login. Cancel
/// messages that arrive while a request runs are noted through Cancelado and answered with an
/// attention DONE after the response.
/// </summary>
sealed class Sessao
{
    const byte SqlBatch = 1, Rpc = 3, Resposta = 4, Atencao = 6, Transacao = 14, Login7 = 16, PreLogin = 18;

    readonly TcpClient cliente;
    readonly NetworkStream rede;
    readonly Executor executor;
    int tamanhoPacote = 4096;
    bool atencaoPendente;

    public Sessao(TcpClient cliente)
    {
        this.cliente = cliente;
        rede = cliente.GetStream();
        executor = new Executor(this);
    }

    public void Executar()
    {
        try
        {
            while (true)
            {
                var (tipo, dados) = LerMensagem();
                if (tipo == 0) break;
                var saida = new Saida();
                switch (tipo)
                {
                    case PreLogin: ResponderPreLogin(saida); break;
                    case Login7: ResponderLogin(dados, saida); break;
                    case SqlBatch:
                        executor.ExecutarLote(Encoding.Unicode.GetString(dados, PularCabecalhos(dados), dados.Length - PularCabecalhos(dados)), null, saida);
                        break;
                    case Rpc: ExecutarRpc(dados, saida); break;
                    case Transacao: executor.PedidoTransacao(dados, PularCabecalhos(dados), saida); break;
                    case Atencao: atencaoPendente = false; saida.Done(Saida.TokenDone, Saida.DoneAtencao, 0, 0); break;
                    default: continue;
                }
                if (atencaoPendente)
                {
                    atencaoPendente = false;
                    saida.Done(Saida.TokenDone, Saida.DoneAtencao, 0, 0);
                }
                Enviar(saida.ToArray());
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        finally
        {
            executor.Dispose();
            cliente.Close();
        }
    }

    /// <summary>
    /// True once the client has sent an attention (cancel) while a request runs. Checked between
    /// statements and while waiting.
    /// </summary>
    public bool Cancelado()
    {
        if (!atencaoPendente && rede.DataAvailable)
        {
            var (tipo, _) = LerMensagem();
            if (tipo == Atencao) atencaoPendente = true;
        }
        return atencaoPendente;
    }

    (byte, byte[]) LerMensagem()
    {
        var corpo = new MemoryStream();
        var cabecalho = new byte[8];
        byte tipo;
        do
        {
            if (!LerExato(cabecalho)) return (0, null);
            tipo = cabecalho[0];
            var parte = new byte[((cabecalho[2] << 8) | cabecalho[3]) - 8];
            if (!LerExato(parte)) return (0, null);
            corpo.Write(parte);
        } while ((cabecalho[1] & 1) == 0);
        return (tipo, corpo.ToArray());
    }

    bool LerExato(byte[] buffer)
    {
        int lidos = 0;
        while (lidos < buffer.Length)
        {
            int n = rede.Read(buffer, lidos, buffer.Length - lidos);
            if (n == 0) return false;
            lidos += n;
        }
        return true;
    }

    void Enviar(byte[] dados)
    {
        int max = tamanhoPacote - 8, pos = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(max, dados.Length - pos);
            var pacote = new byte[n + 8];
            pacote[0] = Resposta;
            pacote[1] = (byte)(pos + n >= dados.Length ? 1 : 0);
            pacote[2] = (byte)((n + 8) >> 8);
            pacote[3] = (byte)(n + 8);
            // Only the packet id is set in the header. The session id bytes stay zero, whereas SQL
            // Server fills them with the connection's SPID.
            pacote[6] = id++;
            Array.Copy(dados, pos, pacote, 8, n);
            rede.Write(pacote);
            pos += n;
        } while (pos < dados.Length);
    }

    /// <summary>
    /// Only the ALL_HEADERS total length is used to skip the headers. The transaction descriptor in
    /// them is never read, while SQL Server binds the request to that transaction.
    /// </summary>
    static int PularCabecalhos(byte[] dados) => BitConverter.ToInt32(dados, 0);

    void ResponderPreLogin(Saida saida)
    {
        // VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS, terminator.
        byte[][] valores = { new byte[] { 16, 0, 0x10, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int pos = valores.Length * 5 + 1;
        var ms = new MemoryStream();
        for (int i = 0; i < valores.Length; i++)
        {
            ms.WriteByte((byte)i);
            ms.WriteByte((byte)(pos >> 8)); ms.WriteByte((byte)pos);
            ms.WriteByte(0); ms.WriteByte((byte)valores[i].Length);
            pos += valores[i].Length;
        }
        ms.WriteByte(0xFF);
        foreach (var v in valores) ms.Write(v);
        saida.Bytes(ms.ToArray());
    }

    void ResponderLogin(byte[] dados, Saida saida)
    {
        tamanhoPacote = Math.Clamp(BitConverter.ToInt32(dados, 8), 512, 32767);
        int ib = BitConverter.ToUInt16(dados, 68), cch = BitConverter.ToUInt16(dados, 70);
        // Login name and password are never read, so every LOGIN7 succeeds, where SQL Server would
        // authenticate them.
        string banco = cch > 0 ? Encoding.Unicode.GetString(dados, ib, cch * 2) : "master";
        executor.Banco = banco;
        saida.EnvChange(1, banco, "master");
        saida.EnvChangeBytes(7, Saida.Collation, Array.Empty<byte>());
        saida.EnvChange(2, "us_english", "");
        saida.LoginAck();
        saida.EnvChange(4, tamanhoPacote.ToString(), tamanhoPacote.ToString());
        saida.Done(Saida.TokenDone, 0, 0, 0);
    }

    /// <summary>
    /// sp_executesql (what SqlCommand sends with parameters): the statement, the declarations and
    /// then the values, each with its TDS type.
    /// </summary>
    void ExecutarRpc(byte[] dados, Saida saida)
    {
        var leitor = new LeitorTds(dados, PularCabecalhos(dados));
        int nomeTamanho = leitor.UShort();
        string procedimento = nomeTamanho == 0xFFFF ? "#" + leitor.UShort() : leitor.Texto(nomeTamanho);
        leitor.UShort();
        var parametros = new List<(string Nome, TipoSql Tipo, object Valor)>();
        while (leitor.Restante > 0 && leitor.Espiar() != 0x80 && leitor.Espiar() != 0xFF)
        {
            string nome = leitor.Texto(leitor.Byte());
            // The parameter status byte is discarded, so output parameters behave as inputs and no
            // return values come back, unlike SQL Server.
            leitor.Byte();
            var (tipo, valor) = leitor.Valor();
            parametros.Add((nome, tipo, valor));
        }
        // Any procedure other than sp_executesql, given by name or as id 10, is refused with error
        // 2812. SQL Server would run any stored procedure that exists.
        if (procedimento != "#10" && !procedimento.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            saida.Erro(2812, 16, 62, "Could not find stored procedure '" + procedimento + "'.", 1);
            saida.Done(Saida.TokenDoneProc, Saida.DoneErro, 0, 0);
            return;
        }
        var variaveis = parametros.Skip(2).ToDictionary(p => p.Nome, p => new Variavel(p.Tipo, p.Valor), StringComparer.OrdinalIgnoreCase);
        executor.ExecutarLote((string)parametros[0].Valor, variaveis, saida);
    }
}

/// <summary>Reads TDS values (RPC parameters) from a message.</summary>
sealed class LeitorTds
{
    readonly byte[] d;
    int p;

    public LeitorTds(byte[] dados, int inicio) { d = dados; p = inicio; }
    public int Restante => d.Length - p;
    public byte Espiar() => d[p];
    public byte Byte() => d[p++];
    public int UShort() { int v = BitConverter.ToUInt16(d, p); p += 2; return v; }
    public int Int() { int v = BitConverter.ToInt32(d, p); p += 4; return v; }
    public string Texto(int caracteres) { string s = Encoding.Unicode.GetString(d, p, caracteres * 2); p += caracteres * 2; return s; }
    byte[] Bytes(int n) { var b = d.AsSpan(p, n).ToArray(); p += n; return b; }

    public (TipoSql, object) Valor()
    {
        byte tipo = Byte();
        switch (tipo)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                {
                    int max = Byte(), n = Byte();
                    TipoSql t = tipo switch
                    {
                        0x26 => TipoSql.De(max == 8 ? "bigint" : max == 2 ? "smallint" : max == 1 ? "tinyint" : "int"),
                        0x68 => TipoSql.De("bit"),
                        0x6D => TipoSql.De("float"),
                        0x6E => TipoSql.De("money"),
                        0x6F => TipoSql.De("datetime"),
                        _ => TipoSql.De("uniqueidentifier")
                    };
                    if (n == 0) return (t, null);
                    var b = Bytes(n);
                    object v = tipo switch
                    {
                        0x26 => n == 8 ? BitConverter.ToInt64(b) : n == 4 ? BitConverter.ToInt32(b) : n == 2 ? BitConverter.ToInt16(b) : (object)(int)b[0],
                        0x68 => b[0] != 0,
                        0x6D => n == 8 ? BitConverter.ToDouble(b) : BitConverter.ToSingle(b),
                        0x6E => n == 8 ? (decimal)(((long)BitConverter.ToInt32(b) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m : BitConverter.ToInt32(b) / 10000m,
                        0x6F => n == 8 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddMilliseconds(BitConverter.ToUInt32(b, 4) * 10 / 3.0)
                                       : new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2)),
                        _ => new Guid(b)
                    };
                    return (t, v);
                }
            case 0x6A: case 0x6C:
                {
                    Byte(); int precisao = Byte(), escala = Byte(), n = Byte();
                    var t = TipoSql.De("decimal(" + precisao + "," + escala + ")");
                    if (n == 0) return (t, null);
                    bool positivo = Byte() == 1;
                    var b = Bytes(n - 1);
                    var inteiros = new int[4];
                    Buffer.BlockCopy(b, 0, inteiros, 0, Math.Min(12, b.Length));
                    return (t, new decimal(inteiros[0], inteiros[1], inteiros[2], !positivo, (byte)escala));
                }
            case 0x28:
                {
                    int n = Byte();
                    if (n == 0) return (TipoSql.De("date"), null);
                    var b = Bytes(3);
                    return (TipoSql.De("date"), new DateTime(1, 1, 1).AddDays(b[0] | b[1] << 8 | b[2] << 16));
                }
            case 0x29: case 0x2A: case 0x2B:
                {
                    int escala = Byte(), n = Byte();
                    var t = TipoSql.De(tipo == 0x29 ? "time" : "datetime2");
                    if (n == 0) return (t, null);
                    var b = Bytes(n);
                    int bytesHora = escala <= 2 ? 3 : escala <= 4 ? 4 : 5;
                    long unidades = 0;
                    for (int i = bytesHora - 1; i >= 0; i--) unidades = (unidades << 8) | b[i];
                    var hora = TimeSpan.FromTicks(unidades * (long)Math.Pow(10, 7 - escala));
                    if (tipo == 0x29) return (t, hora);
                    int dias = b[bytesHora] | b[bytesHora + 1] << 8 | b[bytesHora + 2] << 16;
                    return (t, new DateTime(1, 1, 1).AddDays(dias) + hora);
                }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                {
                    int max = UShort();
                    bool texto = tipo != 0xA5 && tipo != 0xAD, unicode = tipo == 0xE7 || tipo == 0xEF;
                    if (texto) Bytes(5);
                    var t = TipoSql.De(texto ? (unicode ? "nvarchar" : "varchar") : "varbinary");
                    byte[] b;
                    if (max == 0xFFFF)
                    {
                        long total = BitConverter.ToInt64(d, p); p += 8;
                        if (total == -1) return (t, null);
                        var ms = new MemoryStream();
                        for (int n = Int(); n > 0; n = Int()) ms.Write(Bytes(n));
                        b = ms.ToArray();
                    }
                    else
                    {
                        int n = UShort();
                        if (n == 0xFFFF) return (t, null);
                        b = Bytes(n);
                    }
                    return (t, !texto ? b : unicode ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b));
                }
            case 0x22: case 0x23: case 0x63:
                {
                    Int();
                    if (tipo != 0x22) Bytes(5);
                    var t = TipoSql.De(tipo == 0x22 ? "image" : tipo == 0x23 ? "text" : "ntext");
                    int n = Int();
                    if (n == -1) return (t, null);
                    var b = Bytes(n);
                    return (t, tipo == 0x22 ? b : tipo == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b));
                }
            default:
                throw new ErroSql(8016, "The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Type 0x" + tipo.ToString("X2") + " is not supported.");
        }
    }
}
