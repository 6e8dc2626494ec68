// Runs T-SQL batches for one session: control flow, variables, table variables, transactions
// and messages here; each data statement is translated and run by SQLite.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

sealed class Executor : IDisposable
{
    sealed class Cancelamento : Exception { }
    sealed class Retorno : Exception { }

    readonly Sessao sessao;
    readonly SqliteConnection banco;
    SqliteTransaction transacao;
    Dictionary<string, Variavel> variaveis;
    readonly List<string> tabelasDoLote = new List<string>();
    Saida saida;
    byte tokenDone;
    bool semContagem, apenasAnalise;
    long idTransacao;
    public string Banco = "master";
    /// <summary>While a trigger is translated: its table, whose columns "inserted" has.</summary>
    public string Gatilho;
    public long LinhasAfetadas;
    public int NivelTransacao;

    public Executor(Sessao sessao)
    {
        this.sessao = sessao;
        banco = SqlServerStandIn.Banco.Abrir();
    }

    public void Dispose()
    {
        transacao?.Dispose();
        banco.Dispose();
    }

    /// <summary>Runs one batch; returns the error that ended it, if any.</summary>
    public ErroSql ExecutarLote(string sql, Dictionary<string, Variavel> parametros, Saida saida)
    {
        this.saida = saida;
        bool rpc = parametros != null;
        tokenDone = rpc ? Saida.TokenDoneInProc : Saida.TokenDone;
        variaveis = parametros ?? new Dictionary<string, Variavel>(StringComparer.OrdinalIgnoreCase);
        ErroSql erro = null;
        try
        {
            var script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(sql), out IList<ParseError> erros);
            if (erros.Count > 0)
                throw new ErroSql(102, erros[0].Message, 15) { Linha = erros[0].Line };
            foreach (var lote in script.Batches)
                foreach (var instrucao in lote.Statements)
                    Executar(instrucao);
        }
        catch (Retorno) { }
        catch (Cancelamento) { return null; }
        catch (Exception e) when (e is ErroSql || e is not Cancelamento)
        {
            // Any error ends the whole batch here. SQL Server carries on after many
            // statement-level errors, such as duplicate keys (2627) or NULL into a NOT NULL column
            // (515), unless XACT_ABORT is on.
            erro = e as ErroSql ?? new ErroSql(50000, e.Message);
            saida.Erro(erro.Numero, erro.Classe, 1, erro.Message, Math.Max(1, erro.Linha));
            saida.Done(tokenDone, Saida.DoneErro | Saida.DoneMais, 0, 0);
        }
        finally
        {
            foreach (string t in tabelasDoLote) Executar("DROP TABLE IF EXISTS " + Tradutor.Aspas(t), null);
            tabelasDoLote.Clear();
        }
        if (rpc)
        {
            saida.ReturnStatus(0);
            saida.Done(Saida.TokenDoneProc, erro != null ? Saida.DoneErro : 0, 0, 0);
        }
        else saida.Finalizar(Saida.TokenDone);
        return erro;
    }

    void Executar(TSqlStatement s)
    {
        if (sessao != null && sessao.Cancelado()) throw new Cancelamento();
        if (apenasAnalise && !(s is PredicateSetStatement p0 && p0.Options.HasFlag(SetOptions.ParseOnly))) return;
        try { ExecutarInstrucao(s); }
        catch (ErroSql e) when (e.Linha == 0) { e.Linha = s.StartLine; throw; }
        catch (SqliteException e) { throw Traduzir(e, s.StartLine); }
        catch (InvalidOperationException e) when (e.Message.StartsWith("#")) { throw Traduzir(e, s.StartLine); }
    }

    void ExecutarInstrucao(TSqlStatement s)
    {
        switch (s)
        {
            case SelectStatement sel:
                {
                    // SELECT INTO raises error 102 here. SQL Server creates and fills the new
                    // table.
                    if (sel.Into != null) throw new ErroSql(102, "SELECT INTO is not supported by this server.", 15);
                    var tr = new Tradutor(sel, this);
                    string sql = tr.Consulta(sel, out var colunas);
                    var (linhas, _) = Ler(sql, tr.Variaveis);
                    var spec = sel.QueryExpression as QuerySpecification;
                    if (spec != null && spec.SelectElements.Any(e => e is SelectSetVariable))
                    {
                        foreach (var linha in linhas)
                            for (int i = 0; i < spec.SelectElements.Count; i++)
                                if (spec.SelectElements[i] is SelectSetVariable v) Atribuir(v.Variable.Name, linha[i]);
                        LinhasAfetadas = linhas.Count;
                        return;
                    }
                    Enviar(colunas, linhas, Saida.CmdSelect);
                    return;
                }
            case InsertStatement ins:
                {
                    var tr = new Tradutor(ins, this);
                    string sql = tr.Insercao(ins, out var colunas, out string destino, out var colunasDestino);
                    Modificar(sql, tr, colunas, destino, colunasDestino, Saida.CmdInsert);
                    return;
                }
            case UpdateStatement upd:
                {
                    var tr = new Tradutor(upd, this);
                    Modificar(tr.Atualizacao(upd, out var colunas), tr, colunas, null, null, Saida.CmdUpdate);
                    return;
                }
            case DeleteStatement del:
                {
                    var tr = new Tradutor(del, this);
                    Modificar(tr.Exclusao(del, out var colunas), tr, colunas, null, null, Saida.CmdDelete);
                    return;
                }
            case DeclareVariableStatement d:
                foreach (var e in d.Declarations)
                {
                    var tipo = Tradutor.TipoDe(e.DataType);
                    variaveis[e.VariableName.Value] = new Variavel(tipo, null);
                    if (e.Value != null) Atribuir(e.VariableName.Value, Avaliar(e.Value, s));
                }
                return;
            case SetVariableStatement sv:
                {
                    if (sv.Expression == null) throw new ErroSql(102, "SET form not supported by this server.", 15);
                    object valor = Avaliar(sv.Expression, s);
                    if (sv.AssignmentKind != AssignmentKind.Equals)
                    {
                        var atual = Variavel(sv.Variable.Name);
                        valor = atual.Tipo.Grupo == Grupo.Texto && sv.AssignmentKind == AssignmentKind.AddEquals
                            ? (atual.Valor == null || valor == null ? null : Convert.ToString(atual.Valor, CultureInfo.InvariantCulture) + valor)
                            : Calcular(atual.Valor, valor, sv.AssignmentKind);
                    }
                    Atribuir(sv.Variable.Name, valor);
                    return;
                }
            case DeclareTableVariableStatement dt:
                {
                    string nome = dt.Body.VariableName.Value;
                    var tr = new Tradutor(dt, this);
                    Executar("DROP TABLE IF EXISTS " + Tradutor.Aspas(Tradutor.NomeTabela(nome)), null);
                    Executar(tr.CriarTabela(nome, dt.Body.Definition, true), null);
                    tabelasDoLote.Add(Tradutor.NomeTabela(nome));
                    return;
                }
            case IfStatement se:
                if (Verdadeiro(se.Predicate, s)) Executar(se.ThenStatement);
                else if (se.ElseStatement != null) Executar(se.ElseStatement);
                return;
            case BeginEndBlockStatement b:
                foreach (var x in b.StatementList.Statements) Executar(x);
                return;
            case ReturnStatement:
                throw new Retorno();
            case PrintStatement pr:
                saida.Info(0, 0, Convert.ToString(Converter.Para(TipoSql.De("nvarchar(max)"), Avaliar(pr.Expression, s)), CultureInfo.InvariantCulture) ?? "", s.StartLine);
                return;
            case RaiseErrorStatement re:
                {
                    string mensagem = Formatar(Convert.ToString(Avaliar(re.FirstParameter, s), CultureInfo.InvariantCulture), re.OptionalParameters.Select(x => Avaliar(x, s)).ToList());
                    int classe = Convert.ToInt32(Avaliar(re.SecondParameter, s));
                    if (classe <= 10) saida.Info(50000, (byte)classe, mensagem, s.StartLine);
                    else saida.Erro(50000, (byte)classe, (byte)Convert.ToInt32(Avaliar(re.ThirdParameter, s)), mensagem, s.StartLine);
                    return;
                }
            case BeginTransactionStatement:
                IniciarTransacao();
                return;
            case CommitTransactionStatement:
                if (NivelTransacao == 0) throw new ErroSql(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                if (--NivelTransacao == 0) EncerrarTransacao(true);
                return;
            // A savepoint name is ignored and the whole transaction is rolled back. SQL Server
            // rolls back only to that savepoint. SAVE TRANSACTION itself ends up as an unsupported
            // statement.
            case RollbackTransactionStatement:
                if (NivelTransacao == 0) throw new ErroSql(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                EncerrarTransacao(false);
                return;
            case UseStatement u:
                {
                    string novo = u.DatabaseName.Value;
                    // Every accepted name uses the same SQLite connection and tables, so USE only
                    // changes the reported database name. In SQL Server, each database has its own
                    // objects.
                    if (!new[] { "master", "tempdb", "model", "msdb", "Principal" }.Contains(novo, StringComparer.OrdinalIgnoreCase))
                        throw new ErroSql(911, "Database '" + novo + "' does not exist. Make sure that the name is entered correctly.");
                    saida.EnvChange(1, novo, Banco);
                    Banco = novo;
                    return;
                }
            case PredicateSetStatement ps:
                if (ps.Options.HasFlag(SetOptions.NoCount)) semContagem = ps.IsOn;
                if (ps.Options.HasFlag(SetOptions.ParseOnly)) apenasAnalise = ps.IsOn;
                return;
            // SET TRANSACTION ISOLATION LEVEL and other SET commands are accepted and have no
            // effect here. SQL Server applies them to the session.
            case SetTransactionIsolationLevelStatement: case SetCommandStatement:
                return;
            case ExecuteStatement ex:
                {
                    var exec = ex.ExecuteSpecification;
                    string nome = (exec.ExecutableEntity as ExecutableProcedureReference)?.ProcedureReference?.ProcedureReference?.Name?.BaseIdentifier.Value ?? "";
                    // One process, one database: an application lock is always granted at once.
                    if (!nome.Equals("sp_getapplock", StringComparison.OrdinalIgnoreCase) && !nome.Equals("sp_releaseapplock", StringComparison.OrdinalIgnoreCase))
                        throw new ErroSql(2812, "Could not find stored procedure '" + nome + "'.");
                    if (exec.Variable != null) Atribuir(exec.Variable.Name, 0);
                    return;
                }
            case WaitForStatement wf when wf.WaitForOption == WaitForOption.Delay:
                {
                    // Only the DELAY form is handled, read by TimeSpan.Parse. WAITFOR TIME falls
                    // through to the unsupported-statement error, while SQL Server waits until
                    // that time.
                    var fim = DateTime.Now + TimeSpan.Parse(Convert.ToString(Avaliar(wf.Parameter, s), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                    while (DateTime.Now < fim)
                    {
                        if (sessao != null && sessao.Cancelado()) throw new Cancelamento();
                        Thread.Sleep(20);
                    }
                    return;
                }
            case CreateTriggerStatement gt when gt.TriggerType == TriggerType.After && gt.TriggerActions.All(a => a.TriggerActionType == TriggerActionType.Insert):
                {
                    // SQLite runs the body once per inserted row, "inserted" being that row (NEW).
                    Gatilho = gt.TriggerObject.Name.BaseIdentifier.Value;
                    try
                    {
                        var corpo = gt.StatementList.Statements.Select(x => x is UpdateStatement u ? new Tradutor(u, this).Atualizacao(u, out _)
                            : throw new ErroSql(102, "Only UPDATE is supported in a trigger by this server.", 15));
                        Executar("CREATE TRIGGER " + Tradutor.Aspas(gt.Name.BaseIdentifier.Value) + " AFTER INSERT ON " + Tradutor.Aspas(Gatilho) + " BEGIN " + string.Join("; ", corpo) + "; END", null);
                    }
                    finally { Gatilho = null; }
                    return;
                }
            case CreateTableStatement ct:
                {
                    string nome = ct.SchemaObjectName.BaseIdentifier.Value;
                    if (Colunas(nome).Count > 0) throw new ErroSql(2714, "There is already an object named '" + nome + "' in the database.");
                    Executar(new Tradutor(ct, this).CriarTabela(nome, ct.Definition, nome.StartsWith("#")), null);
                    return;
                }
        }
        throw new ErroSql(102, "Statement " + s.GetType().Name.Replace("Statement", "").ToUpperInvariant() + " is not supported by this server.", 15);
    }

    // ---- data ----

    SqliteCommand Comando(string sql, IEnumerable<string> nomes)
    {
        var cmd = banco.CreateCommand();
        cmd.CommandText = sql;
        cmd.Transaction = transacao;
        if (nomes != null)
            foreach (string nome in nomes)
            {
                var v = Variavel(nome);
                cmd.Parameters.AddWithValue(nome.ToLowerInvariant(), Converter.ParaSqlite(v.Valor, v.Tipo));
            }
        return cmd;
    }

    int Executar(string sql, IEnumerable<string> nomes)
    {
        using var cmd = Comando(sql, nomes);
        return cmd.ExecuteNonQuery();
    }

    (List<object[]>, int) Ler(string sql, IEnumerable<string> nomes)
    {
        using var cmd = Comando(sql, nomes);
        using var r = cmd.ExecuteReader();
        var linhas = new List<object[]>();
        while (r.Read())
        {
            var linha = new object[r.FieldCount];
            r.GetValues(linha);
            for (int i = 0; i < linha.Length; i++) if (linha[i] is DBNull) linha[i] = null;
            linhas.Add(linha);
        }
        return (linhas, r.FieldCount);
    }

    void Modificar(string sql, Tradutor tr, List<Coluna> colunas, string destino, List<string> colunasDestino, int comando)
    {
        int afetadas;
        if (colunas == null) afetadas = Executar(sql, tr.Variaveis);
        else
        {
            var (linhas, _) = Ler(sql, tr.Variaveis);
            afetadas = linhas.Count;
            if (destino == null) Enviar(colunas, linhas, comando);
            else
            {
                var nomes = colunasDestino != null && colunasDestino.Count > 0 ? colunasDestino : Colunas(destino).Where(c => !c.Identidade).Select(c => c.Nome).ToList();
                foreach (var linha in linhas)
                {
                    using var cmd = Comando("INSERT INTO " + Tradutor.Aspas(Tradutor.NomeTabela(destino)) + " (" + string.Join(", ", nomes.Select(Tradutor.Aspas)) + ") VALUES (" + string.Join(", ", nomes.Select((_, i) => "$p" + i)) + ")", null);
                    for (int i = 0; i < nomes.Count; i++) cmd.Parameters.AddWithValue("$p" + i, linha[i] ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        LinhasAfetadas = afetadas;
        if (colunas == null || destino != null)
            saida.Done(tokenDone, Saida.DoneMais | (semContagem ? 0 : Saida.DoneContagem), comando, afetadas);
    }

    void Enviar(List<Coluna> colunas, List<object[]> linhas, int comando)
    {
        for (int i = 0; i < colunas.Count; i++)
            if (colunas[i].Tipo == null || colunas[i].Tipo.Grupo == Grupo.Nulo)
                colunas[i].Tipo = Converter.PorValores(linhas.Select(l => l[i]));
        var convertidas = linhas.Select(l => colunas.Select((c, i) => Converter.Para(c.Tipo, l[i])).ToArray()).ToList();
        saida.Resultado(colunas, convertidas);
        LinhasAfetadas = linhas.Count;
        saida.Done(tokenDone, Saida.DoneMais | (semContagem ? 0 : Saida.DoneContagem), comando, linhas.Count);
    }

    object Avaliar(ScalarExpression e, TSqlStatement s)
    {
        var tr = new Tradutor(s, this);
        var (linhas, _) = Ler(tr.Expressao(e), tr.Variaveis);
        return linhas[0][0];
    }

    bool Verdadeiro(BooleanExpression b, TSqlStatement s)
    {
        var tr = new Tradutor(s, this);
        var (linhas, _) = Ler("SELECT CASE WHEN " + tr.Tr(b) + " THEN 1 ELSE 0 END", tr.Variaveis);
        return Convert.ToInt64(linhas[0][0]) == 1;
    }

    static object Calcular(object a, object b, AssignmentKind tipo)
    {
        if (a == null || b == null) return null;
        double x = Convert.ToDouble(a, CultureInfo.InvariantCulture), y = Convert.ToDouble(b, CultureInfo.InvariantCulture);
        double r = tipo switch { AssignmentKind.AddEquals => x + y, AssignmentKind.SubtractEquals => x - y, AssignmentKind.MultiplyEquals => x * y, _ => x / y };
        return a is long && b is long && tipo != AssignmentKind.DivideEquals ? (object)(long)r : r;
    }

    static string Formatar(string mensagem, List<object> args)
    {
        var sb = new StringBuilder();
        int arg = 0;
        for (int i = 0; i < mensagem.Length; i++)
        {
            // Only %s, %d and %i are replaced, with no width, precision or flags. SQL Server's
            // RAISERROR also takes %u, %o and %x, along with those modifiers.
            if (mensagem[i] == '%' && i + 1 < mensagem.Length && "sdi".Contains(mensagem[i + 1]))
            {
                sb.Append(arg < args.Count ? Convert.ToString(args[arg++], CultureInfo.InvariantCulture) : "(null)");
                i++;
            }
            else sb.Append(mensagem[i]);
        }
        return sb.ToString();
    }

    // ---- variables and catalog ----

    Variavel Variavel(string nome) => variaveis.TryGetValue(nome, out var v) ? v
        : throw new ErroSql(137, "Must declare the scalar variable \"" + nome + "\".", 15);

    public TipoSql TipoVariavel(string nome) => variaveis.TryGetValue(nome, out var v) ? v.Tipo : null;

    void Atribuir(string nome, object valor)
    {
        var v = Variavel(nome);
        v.Valor = valor == null ? null : Converter.Para(v.Tipo, valor);
    }

    /// <summary>Columns of a table, temp table or table variable, with their declared types.</summary>
    public List<(string Nome, TipoSql Tipo, bool Identidade)> Colunas(string tabela)
    {
        var colunas = new List<(string, TipoSql, bool)>();
        using var cmd = Comando("SELECT name, type, pk FROM pragma_table_info($t, 'temp') UNION ALL SELECT name, type, pk FROM pragma_table_info($t, 'main') WHERE NOT EXISTS (SELECT 1 FROM pragma_table_info($t, 'temp'))", null);
        cmd.Parameters.AddWithValue("$t", Gatilho != null && tabela.Equals("inserted", StringComparison.OrdinalIgnoreCase) ? Gatilho : Tradutor.NomeTabela(tabela));
        using var r = cmd.ExecuteReader();
        while (r.Read())
            colunas.Add((r.GetString(0), TipoSql.De(r.GetString(1)) ?? TipoSql.De("nvarchar(max)"), r.GetString(1) == "INTEGER" && r.GetInt64(2) == 1));
        return colunas;
    }

    // ---- transactions ----

    void IniciarTransacao()
    {
        if (NivelTransacao++ > 0) return;
        // BEGIN TRANSACTION takes SQLite's write lock at once. Other sessions' writes then wait
        // for commit or rollback, and fail as 1222 after the busy timeout. SQL Server instead
        // locks only the rows or pages in use.
        transacao = banco.BeginTransaction(deferred: false);
        idTransacao++;
        saida.EnvChangeBytes(8, BitConverter.GetBytes(idTransacao), Array.Empty<byte>());
    }

    void EncerrarTransacao(bool confirmar)
    {
        if (transacao == null) return;
        if (confirmar) transacao.Commit(); else transacao.Rollback();
        transacao.Dispose();
        transacao = null;
        NivelTransacao = 0;
        saida.EnvChangeBytes((byte)(confirmar ? 9 : 10), Array.Empty<byte>(), BitConverter.GetBytes(idTransacao));
    }

    /// <summary>Transaction manager request (SqlConnection.BeginTransaction, Commit, Rollback).</summary>
    public void PedidoTransacao(byte[] dados, int inicio, Saida saida)
    {
        this.saida = saida;
        int tipo = BitConverter.ToUInt16(dados, inicio);
        try
        {
            // Any other request type, such as a savepoint or a promotion, is acknowledged with
            // DONE and does nothing. SQL Server carries those requests out.
            switch (tipo)
            {
                case 5: IniciarTransacao(); break;
                case 7: NivelTransacao = 1; EncerrarTransacao(true); break;
                case 8: EncerrarTransacao(false); break;
            }
            saida.Done(Saida.TokenDone, 0, 0, 0);
        }
        catch (SqliteException e)
        {
            var erro = Traduzir(e, 1);
            saida.Erro(erro.Numero, erro.Classe, 1, erro.Message, 1);
            saida.Done(Saida.TokenDone, Saida.DoneErro, 0, 0);
        }
    }

    // ---- errors ----

    static ErroSql Traduzir(Exception e, int linha)
    {
        string m = e.Message;
        int i = m.IndexOf('#');
        if (i >= 0 && m.IndexOf('#', i + 1) > i)
        {
            int j = m.IndexOf('#', i + 1);
            if (int.TryParse(m.AsSpan(i + 1, j - i - 1), out int numero))
                return new ErroSql(numero, m.Substring(j + 1).TrimEnd('\'', '.', ' ') + ".") { Linha = linha };
        }
        string detalhe = e is SqliteException se ? (se.Message.Contains("'") ? se.Message.Substring(se.Message.IndexOf('\'') + 1).TrimEnd('\'', '.') : se.Message) : m;
        ErroSql erro;
        if (detalhe.StartsWith("no such table: "))
            erro = new ErroSql(208, "Invalid object name '" + detalhe.Substring(15) + "'.");
        else if (detalhe.StartsWith("no such column: "))
            erro = new ErroSql(207, "Invalid column name '" + detalhe.Substring(16).Split('.').Last().Trim('"') + "'.");
        else if (detalhe.StartsWith("UNIQUE constraint failed"))
            erro = new ErroSql(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key (" + detalhe.Substring(25) + ").", 14);
        else if (detalhe.StartsWith("NOT NULL constraint failed: "))
        {
            var partes = detalhe.Substring(28).Split('.');
            erro = new ErroSql(515, "Cannot insert the value NULL into column '" + partes.Last() + "', table '" + partes.First() + "'; column does not allow nulls. INSERT fails.");
        }
        else if (detalhe.StartsWith("no such function: "))
            erro = new ErroSql(195, "'" + detalhe.Substring(18) + "' is not a recognized built-in function name.", 15);
        else if (detalhe.Contains("database is locked"))
            erro = new ErroSql(1222, "Lock request time out period exceeded.");
        else
            erro = new ErroSql(50000, detalhe);
        erro.Linha = linha;
        return erro;
    }
}
