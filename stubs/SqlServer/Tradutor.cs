// Turns one T-SQL statement (parsed by ScriptDom) into SQLite text. The statement's own tokens
// are copied, and only the fragments whose meaning differs are rewritten: functions, CONVERT,
// string "+", TOP/OFFSET, table hints, table variables and mixed-type comparisons. Types are
// inferred from the schema as SQL Server would, for those rewrites and for the result columns.
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

sealed class Fonte
{
    public string Alias;
    public List<(string Nome, TipoSql Tipo)> Colunas;
}

sealed class Tradutor
{
    readonly IList<TSqlParserToken> tokens;
    readonly Executor executor;
    readonly Dictionary<int, List<TSqlFragment>> alvos = new Dictionary<int, List<TSqlFragment>>();
    readonly List<TSqlFragment> pilha = new List<TSqlFragment>();
    readonly List<List<Fonte>> escopos = new List<List<Fonte>>();
    readonly Dictionary<string, List<(string, TipoSql)>> ctes = new Dictionary<string, List<(string, TipoSql)>>(StringComparer.OrdinalIgnoreCase);
    /// <summary>Scalar variables the text refers to; the executor binds them.</summary>
    public readonly HashSet<string> Variaveis = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    bool emOutput;

    sealed class Coletor : TSqlFragmentVisitor
    {
        public readonly List<TSqlFragment> Todos = new List<TSqlFragment>();
        public override void Visit(TSqlFragment f) { Todos.Add(f); }
    }

    public Tradutor(TSqlFragment fragmento, Executor executor)
    {
        tokens = fragmento.ScriptTokenStream;
        this.executor = executor;
        var coletor = new Coletor();
        fragmento.Accept(coletor);
        foreach (var f in coletor.Todos)
        {
            if (f.FirstTokenIndex < 0 || !TemRegra(f)) continue;
            if (!alvos.TryGetValue(f.FirstTokenIndex, out var lista)) alvos[f.FirstTokenIndex] = lista = new List<TSqlFragment>();
            lista.Add(f);
        }
    }

    static bool TemRegra(TSqlFragment f) => f is QuerySpecification or SelectScalarExpression or SelectSetVariable or NamedTableReference
        or VariableTableReference or FunctionCall or ConvertCall or CastCall
        or ParameterlessCall or GlobalVariableExpression or BinaryExpression
        or BooleanComparisonExpression or BooleanTernaryExpression or ColumnReferenceExpression or BinaryLiteral;

    public static string Aspas(string nome) => "\"" + nome.Replace("\"", "\"\"") + "\"";

    /// <summary>Table names as SQLite holds them: temp tables keep '#', table variables are lower-case.</summary>
    public static string NomeTabela(string nome) => nome.StartsWith("@") ? nome.ToLowerInvariant() : nome;

    // ---- text emission ----

    public string Tr(TSqlFragment f)
    {
        if (f == null) return "";
        pilha.Add(f);
        try { return Regra(f) ?? Faixa(f.FirstTokenIndex, f.LastTokenIndex, null); }
        finally { pilha.RemoveAt(pilha.Count - 1); }
    }

    string Faixa(int a, int b, Dictionary<TSqlFragment, string> trocas)
    {
        var sb = new StringBuilder();
        for (int i = a; i <= b;)
        {
            TSqlFragment alvo = trocas?.Keys.Where(f => f.FirstTokenIndex == i && f.LastTokenIndex <= b).OrderByDescending(f => f.LastTokenIndex).FirstOrDefault();
            if (alvo != null)
            {
                sb.Append(trocas[alvo]);
                i = alvo.LastTokenIndex + 1;
                continue;
            }
            if (alvos.TryGetValue(i, out var lista))
                alvo = lista.Where(f => f.LastTokenIndex <= b && !pilha.Contains(f)).OrderByDescending(f => f.LastTokenIndex).FirstOrDefault();
            if (alvo != null)
            {
                sb.Append(Tr(alvo));
                i = alvo.LastTokenIndex + 1;
                continue;
            }
            sb.Append(Token(tokens[i]));
            i++;
        }
        return sb.ToString();
    }

    string Token(TSqlParserToken t)
    {
        switch (t.TokenType)
        {
            case TSqlTokenType.UnicodeStringLiteral: return t.Text.Substring(1);
            case TSqlTokenType.Variable:
                Variaveis.Add(t.Text);
                return t.Text.ToLowerInvariant();
            case TSqlTokenType.Identifier when t.Text.StartsWith("#"): return Aspas(t.Text);
            default: return t.Text;
        }
    }

    string Regra(TSqlFragment f)
    {
        switch (f)
        {
            case QuerySpecification q: return RegraConsulta(q);
            case SelectScalarExpression s when s.ColumnName != null: return Tr(s.Expression) + " AS " + Aspas(s.ColumnName.Value);
            case SelectSetVariable s: return Tr(s.Expression);
            case NamedTableReference n when executor.Gatilho != null && n.SchemaObject.BaseIdentifier.Value.Equals("inserted", StringComparison.OrdinalIgnoreCase):
                return "(SELECT " + string.Join(", ", executor.Colunas("inserted").Select(c => "NEW." + Aspas(c.Nome) + " AS " + Aspas(c.Nome))) + ") AS " + Aspas(n.Alias?.Value ?? "inserted");
            case NamedTableReference n:
                // The schema is dropped, so dbo.T and any other schema's T name the same table,
                // whereas SQL Server keeps them apart.
                return Aspas(NomeTabela(n.SchemaObject.BaseIdentifier.Value)) + (n.Alias != null ? " AS " + Aspas(n.Alias.Value) : "");
            case VariableTableReference v:
                return Aspas(NomeTabela(v.Variable.Name)) + (v.Alias != null ? " AS " + Aspas(v.Alias.Value) : "");
            case FunctionCall fc: return RegraFuncao(fc);
            case ConvertCall c: return Conversao(c.DataType, c.Parameter, c.Style);
            case CastCall c: return Conversao(c.DataType, c.Parameter, null);
            // Any call other than CURRENT_TIMESTAMP, such as CURRENT_USER or SYSTEM_USER, always
            // gives 'dbo', whereas SQL Server gives the current user or login name.
            case ParameterlessCall p: return p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? "getdate()" : "'dbo'";
            case GlobalVariableExpression g: return RegraGlobal(g.Name.ToUpperInvariant());
            case BinaryExpression b: return RegraBinaria(b);
            case BooleanComparisonExpression c: return RegraComparacao(c);
            case BooleanTernaryExpression t: return RegraEntre(t);
            case ColumnReferenceExpression c when c.MultiPartIdentifier != null:
                {
                    var ids = c.MultiPartIdentifier.Identifiers;
                    // INSERTED and DELETED both become the bare column, which RETURNING reads
                    // after the change, so DELETED in an UPDATE's OUTPUT gives the new value,
                    // whereas SQL Server gives the old one.
                    if (emOutput && ids.Count == 2 && (ids[0].Value.Equals("INSERTED", StringComparison.OrdinalIgnoreCase) || ids[0].Value.Equals("DELETED", StringComparison.OrdinalIgnoreCase)))
                        return Aspas(ids[1].Value);
                    if (ids.Count > 2) return Aspas(ids[ids.Count - 2].Value) + "." + Aspas(ids[ids.Count - 1].Value);
                    return null;
                }
            case BinaryLiteral bl: return "X'" + bl.Value.Substring(2) + "'";
        }
        return null;
    }

    string RegraConsulta(QuerySpecification q)
    {
        EmpilharEscopo(q.FromClause?.TableReferences);
        try
        {
            var trocas = new Dictionary<TSqlFragment, string>();
            string limite = "";
            if (q.TopRowFilter != null)
            {
                // TOP PERCENT is refused and WITH TIES is dropped without notice, whereas SQL
                // Server supports both.
                if (q.TopRowFilter.Percent) throw new ErroSql(102, "TOP PERCENT is not supported by this server.", 15);
                trocas[q.TopRowFilter] = "";
                limite = " LIMIT " + Tr(q.TopRowFilter.Expression);
            }
            if (q.OffsetClause != null)
            {
                trocas[q.OffsetClause] = "";
                limite = " LIMIT " + (q.OffsetClause.FetchExpression != null ? Tr(q.OffsetClause.FetchExpression) : "-1") + " OFFSET " + Tr(q.OffsetClause.OffsetExpression);
            }
            return Faixa(q.FirstTokenIndex, q.LastTokenIndex, trocas) + limite;
        }
        finally { escopos.RemoveAt(escopos.Count - 1); }
    }

    string RegraGlobal(string nome) => nome switch
    {
        "@@IDENTITY" => "last_insert_rowid()",
        "@@ROWCOUNT" => executor.LinhasAfetadas.ToString(CultureInfo.InvariantCulture),
        "@@TRANCOUNT" => executor.NivelTransacao.ToString(CultureInfo.InvariantCulture),
        "@@ERROR" => "0",
        "@@SPID" => "51",
        "@@VERSION" => "'Microsoft SQL Server (stand-in)'",
        "@@SERVERNAME" => "'PRINCIPAL'",
        _ => throw new ErroSql(137, "Must declare the scalar variable \"" + nome + "\".", 15)
    };

    static string ParteData(ScalarExpression e) => Banco.NormalizarParte(e switch
    {
        IdentifierLiteral i => i.Value,
        ColumnReferenceExpression c => c.MultiPartIdentifier.Identifiers[^1].Value,
        StringLiteral s => s.Value,
        _ => e.ToString()
    });

    string Args(IEnumerable<ScalarExpression> args) => string.Join(", ", args.Select(Tr));

    string RegraFuncao(FunctionCall fc)
    {
        if (fc.CallTarget != null) return null;
        var p = fc.Parameters;
        switch (fc.FunctionName.Value.ToUpperInvariant())
        {
            case "ISNULL": return "ifnull(" + Args(p) + ")";
            case "GETDATE": case "SYSDATETIME": case "CURRENT_TIMESTAMP": return "getdate()";
            case "LEN": return "len_(" + Args(p) + ")";
            // SQLite's length counts characters for text, whereas DATALENGTH counts bytes, two per
            // character for nvarchar.
            case "DATALENGTH": return "length(" + Args(p) + ")";
            case "SUBSTRING": return "substr(" + Args(p) + ")";
            case "DATEADD": case "DATEDIFF":
                return fc.FunctionName.Value.ToLowerInvariant() + "('" + ParteData(p[0]) + "', " + Args(p.Skip(1)) + ")";
            // last_insert_rowid also counts inserts into tables without IDENTITY, whose rowid
            // SCOPE_IDENTITY never returns.
            case "SCOPE_IDENTITY": return "last_insert_rowid()";
            case "COUNT_BIG": return fc.Parameters.Count == 1 && fc.Parameters[0] is ColumnReferenceExpression { ColumnType: ColumnType.Wildcard } ? "count(*)" : "count(" + Args(p) + ")";
            default: return null;
        }
    }

    string Conversao(DataTypeReference tipo, ScalarExpression valor, ScalarExpression estilo)
    {
        var origem = Tipo(valor);
        return "convert_('" + TipoDe(tipo, true) + "', " + Tr(valor) + ", " + (estilo != null ? Tr(estilo) : "NULL") + ", '" + (origem?.ToString() ?? "") + "')";
    }

    string RegraBinaria(BinaryExpression b)
    {
        var t1 = Tipo(b.FirstExpression);
        var t2 = Tipo(b.SecondExpression);
        bool texto1 = t1?.Grupo == Grupo.Texto, texto2 = t2?.Grupo == Grupo.Texto;
        bool indef1 = t1 == null || t1.Grupo == Grupo.Nulo, indef2 = t2 == null || t2.Grupo == Grupo.Nulo;
        switch (b.BinaryExpressionType)
        {
            case BinaryExpressionType.Add when (texto1 || texto2) && (texto1 || indef1) && (texto2 || indef2):
                return "(" + Tr(b.FirstExpression) + " || " + Tr(b.SecondExpression) + ")";
            case BinaryExpressionType.Add or BinaryExpressionType.Subtract when t1?.Grupo == Grupo.Data && t2 != null && t2.Numerico:
                return "dateadd('day', " + (b.BinaryExpressionType == BinaryExpressionType.Subtract ? "-" : "") + "(" + Tr(b.SecondExpression) + "), " + Tr(b.FirstExpression) + ")";
            // Decimal division runs in floating point through REAL, whereas SQL Server divides
            // decimals exactly to the result scale.
            case BinaryExpressionType.Divide when Tipo(b)?.Grupo is Grupo.Decimal or Grupo.Flutuante:
                return "(CAST(" + Tr(b.FirstExpression) + " AS REAL) / " + Tr(b.SecondExpression) + ")";
        }
        if (texto1 && t2 != null && t2.Numerico) return "(" + Numero(t2) + "(" + Tr(b.FirstExpression) + ")" + Operador(b) + Tr(b.SecondExpression) + ")";
        if (texto2 && t1 != null && t1.Numerico) return "(" + Tr(b.FirstExpression) + Operador(b) + Numero(t1) + "(" + Tr(b.SecondExpression) + "))";
        return null;
    }

    /// <summary>Text meeting a number converts to that number's kind: integer or decimal.</summary>
    static string Numero(TipoSql numero) => numero.Grupo is Grupo.Inteiro or Grupo.Bit ? "numi" : "numd";

    static string Operador(BinaryExpression b) => b.BinaryExpressionType switch
    {
        BinaryExpressionType.Add => " + ",
        BinaryExpressionType.Subtract => " - ",
        BinaryExpressionType.Multiply => " * ",
        BinaryExpressionType.Divide => " / ",
        BinaryExpressionType.Modulo => " % ",
        BinaryExpressionType.BitwiseAnd => " & ",
        BinaryExpressionType.BitwiseOr => " | ",
        _ => throw new ErroSql(102, "Operator not supported by this server.", 15)
    };

    /// <summary>
    /// Comparisons convert as SQL Server does: text against a number becomes a number (failing
    /// on non-numeric text), and dates of different kinds or text against a date compare as dates.
    /// </summary>
    string RegraComparacao(BooleanComparisonExpression c)
    {
        var t1 = Tipo(c.FirstExpression);
        var t2 = Tipo(c.SecondExpression);
        string a = null, b = null;
        if ((t1?.Grupo == Grupo.Data || t2?.Grupo == Grupo.Data) && t1?.Nome != t2?.Nome)
        {
            a = "dt(" + Tr(c.FirstExpression) + ")";
            b = "dt(" + Tr(c.SecondExpression) + ")";
        }
        else if (t1 != null && t1.Numerico && t2?.Grupo == Grupo.Texto)
        {
            a = Tr(c.FirstExpression);
            b = Numero(t1) + "(" + Tr(c.SecondExpression) + ")";
        }
        else if (t2 != null && t2.Numerico && t1?.Grupo == Grupo.Texto)
        {
            a = Numero(t2) + "(" + Tr(c.FirstExpression) + ")";
            b = Tr(c.SecondExpression);
        }
        else if (c.ComparisonType is BooleanComparisonType.NotLessThan or BooleanComparisonType.NotGreaterThan)
        {
            a = Tr(c.FirstExpression);
            b = Tr(c.SecondExpression);
        }
        else return null;
        string op = c.ComparisonType switch
        {
            BooleanComparisonType.Equals => "=",
            BooleanComparisonType.NotEqualToBrackets or BooleanComparisonType.NotEqualToExclamation => "<>",
            BooleanComparisonType.GreaterThan => ">",
            BooleanComparisonType.LessThan => "<",
            BooleanComparisonType.GreaterThanOrEqualTo or BooleanComparisonType.NotLessThan => ">=",
            BooleanComparisonType.LessThanOrEqualTo or BooleanComparisonType.NotGreaterThan => "<=",
            _ => throw new ErroSql(102, "Comparison not supported by this server.", 15)
        };
        return a + " " + op + " " + b;
    }

    string RegraEntre(BooleanTernaryExpression t)
    {
        var tipos = new[] { Tipo(t.FirstExpression), Tipo(t.SecondExpression), Tipo(t.ThirdExpression) };
        if (!tipos.Any(x => x?.Grupo == Grupo.Data) || tipos.All(x => x?.Nome == tipos[0]?.Nome)) return null;
        return "dt(" + Tr(t.FirstExpression) + ")" + (t.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? " NOT" : "")
            + " BETWEEN dt(" + Tr(t.SecondExpression) + ") AND dt(" + Tr(t.ThirdExpression) + ")";
    }

    // ---- scopes and types ----

    public void EmpilharEscopo(IEnumerable<TableReference> tabelas)
    {
        var fontes = new List<Fonte>();
        foreach (var t in tabelas ?? Enumerable.Empty<TableReference>()) Fontes(t, fontes);
        escopos.Add(fontes);
    }

    public void EmpilharFonte(string alias, string tabela)
    {
        escopos.Add(new List<Fonte> { new Fonte { Alias = alias, Colunas = executor.Colunas(tabela).Select(c => (c.Nome, c.Tipo)).ToList() } });
    }

    public void Desempilhar() => escopos.RemoveAt(escopos.Count - 1);

    void Fontes(TableReference t, List<Fonte> fontes)
    {
        switch (t)
        {
            case NamedTableReference n:
                {
                    string nome = n.SchemaObject.BaseIdentifier.Value;
                    fontes.Add(new Fonte
                    {
                        Alias = n.Alias?.Value ?? nome,
                        Colunas = ctes.TryGetValue(nome, out var c) ? c : executor.Colunas(nome).Select(x => (x.Nome, x.Tipo)).ToList()
                    });
                    break;
                }
            case VariableTableReference v:
                fontes.Add(new Fonte { Alias = v.Alias?.Value ?? v.Variable.Name, Colunas = executor.Colunas(v.Variable.Name).Select(x => (x.Nome, x.Tipo)).ToList() });
                break;
            case JoinTableReference j:
                Fontes(j.FirstTableReference, fontes);
                Fontes(j.SecondTableReference, fontes);
                break;
            case JoinParenthesisTableReference p:
                Fontes(p.Join, fontes);
                break;
            case QueryDerivedTable d:
                {
                    var colunas = ColunasDe(d.QueryExpression).Select(c => (c.Nome, c.Tipo)).ToList();
                    for (int i = 0; i < d.Columns.Count && i < colunas.Count; i++) colunas[i] = (d.Columns[i].Value, colunas[i].Tipo);
                    fontes.Add(new Fonte { Alias = d.Alias?.Value ?? "", Colunas = colunas });
                    break;
                }
        }
    }

    public void RegistrarCtes(WithCtesAndXmlNamespaces with)
    {
        if (with == null) return;
        foreach (var cte in with.CommonTableExpressions)
        {
            var colunas = ColunasDe(cte.QueryExpression).Select(c => (c.Nome, c.Tipo)).ToList();
            for (int i = 0; i < cte.Columns.Count && i < colunas.Count; i++) colunas[i] = (cte.Columns[i].Value, colunas[i].Item2);
            ctes[cte.ExpressionName.Value] = colunas;
        }
    }

    /// <summary>Name and type of each column a query returns.</summary>
    public List<Coluna> ColunasDe(QueryExpression q)
    {
        switch (q)
        {
            case QueryParenthesisExpression p: return ColunasDe(p.QueryExpression);
            // Only the first query's columns give the types, whereas SQL Server types each column
            // of a UNION by the precedence of all its inputs.
            case BinaryQueryExpression b: return ColunasDe(b.FirstQueryExpression);
            case QuerySpecification s:
                EmpilharEscopo(s.FromClause?.TableReferences);
                try
                {
                    var colunas = new List<Coluna>();
                    foreach (var e in s.SelectElements)
                    {
                        switch (e)
                        {
                            case SelectScalarExpression x:
                                colunas.Add(new Coluna(x.ColumnName?.Value ?? (x.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null ? cr.MultiPartIdentifier.Identifiers[^1].Value : ""), Tipo(x.Expression)));
                                break;
                            case SelectStarExpression estrela:
                                string qual = estrela.Qualifier?.Identifiers[^1].Value;
                                foreach (var f in escopos[^1].Where(f => qual == null || f.Alias.Equals(qual, StringComparison.OrdinalIgnoreCase)))
                                    colunas.AddRange(f.Colunas.Select(c => new Coluna(c.Nome, c.Tipo)));
                                break;
                            case SelectSetVariable v:
                                colunas.Add(new Coluna("", Tipo(v.Expression)));
                                break;
                        }
                    }
                    return colunas;
                }
                finally { escopos.RemoveAt(escopos.Count - 1); }
        }
        return new List<Coluna>();
    }

    TipoSql TipoColuna(ColumnReferenceExpression c)
    {
        if (c.ColumnType != ColumnType.Regular || c.MultiPartIdentifier == null) return null;
        var ids = c.MultiPartIdentifier.Identifiers;
        string coluna = ids[^1].Value, tabela = ids.Count >= 2 ? ids[^2].Value : null;
        for (int i = escopos.Count - 1; i >= 0; i--)
            foreach (var f in escopos[i])
                if (tabela == null || f.Alias.Equals(tabela, StringComparison.OrdinalIgnoreCase) || (emOutput && (tabela.Equals("INSERTED", StringComparison.OrdinalIgnoreCase) || tabela.Equals("DELETED", StringComparison.OrdinalIgnoreCase))))
                    foreach (var col in f.Colunas)
                        if (col.Nome.Equals(coluna, StringComparison.OrdinalIgnoreCase)) return col.Tipo;
        return null;
    }

    public static TipoSql TipoDe(DataTypeReference t, bool emConversao = false)
    {
        if (t is SqlDataTypeReference s)
        {
            string nome = s.SqlDataTypeOption.ToString().ToLowerInvariant();
            var args = s.Parameters.Select(p => p is MaxLiteral ? "max" : p.Value).ToList();
            if (args.Count == 0 && emConversao && nome is "varchar" or "nvarchar" or "char" or "nchar") args.Add("30");
            return TipoSql.De(nome + (args.Count > 0 ? "(" + string.Join(",", args) + ")" : ""))
                ?? throw new ErroSql(2715, "Column, parameter, or variable: cannot find data type " + nome + ".");
        }
        string nomeUsuario = t.Name.BaseIdentifier.Value;
        return TipoSql.De(nomeUsuario) ?? throw new ErroSql(2715, "Column, parameter, or variable: cannot find data type " + nomeUsuario + ".");
    }

    public TipoSql Tipo(ScalarExpression e)
    {
        switch (e)
        {
            // A literal beyond int range is typed bigint here, whereas SQL Server types it as
            // decimal, for example 3000000000 as numeric(10,0).
            case IntegerLiteral i: return TipoSql.De(long.TryParse(i.Value, out long inteiro) && (inteiro > int.MaxValue || inteiro < int.MinValue) ? "bigint" : "int");
            case NumericLiteral n:
                {
                    string v = n.Value.TrimStart('-', '+');
                    int ponto = v.IndexOf('.');
                    return TipoSql.Decimal(Math.Max(1, v.Replace(".", "").Length), ponto < 0 ? 0 : v.Length - ponto - 1);
                }
            case RealLiteral: return TipoSql.De("float");
            case MoneyLiteral: return TipoSql.De("money");
            case StringLiteral s: return TipoSql.De((s.IsNational ? "nvarchar(" : "varchar(") + Math.Max(1, s.Value.Length) + ")");
            case NullLiteral: return TipoSql.Nulo;
            case BinaryLiteral: return TipoSql.De("varbinary(max)");
            case VariableReference v: return executor.TipoVariavel(v.Name);
            case GlobalVariableExpression g: return g.Name.ToUpperInvariant() is "@@IDENTITY" ? TipoSql.Decimal(38, 0) : g.Name.ToUpperInvariant() is "@@VERSION" or "@@SERVERNAME" ? TipoSql.De("nvarchar(128)") : TipoSql.De("int");
            case ColumnReferenceExpression c: return TipoColuna(c);
            case ParenthesisExpression p: return Tipo(p.Expression);
            case UnaryExpression u: return Tipo(u.Expression);
            case ScalarSubquery sq: return ColunasDe(sq.QueryExpression).FirstOrDefault()?.Tipo;
            case ConvertCall c: return TipoDe(c.DataType, true);
            case CastCall c: return TipoDe(c.DataType, true);
            case CoalesceExpression c: return c.Expressions.Select(Tipo).Aggregate((TipoSql)null, TipoSql.Maior);
            case NullIfExpression n: return Tipo(n.FirstExpression);
            case SearchedCaseExpression c: return c.WhenClauses.Select(w => Tipo(w.ThenExpression)).Append(c.ElseExpression == null ? null : Tipo(c.ElseExpression)).Aggregate((TipoSql)null, TipoSql.Maior);
            case SimpleCaseExpression c: return c.WhenClauses.Select(w => Tipo(w.ThenExpression)).Append(c.ElseExpression == null ? null : Tipo(c.ElseExpression)).Aggregate((TipoSql)null, TipoSql.Maior);
            case ParameterlessCall p: return p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? TipoSql.De("datetime") : TipoSql.De("nvarchar(128)");
            case BinaryExpression b: return TipoBinaria(b);
            case FunctionCall f: return TipoFuncao(f);
        }
        return null;
    }

    TipoSql TipoBinaria(BinaryExpression b)
    {
        var t1 = Tipo(b.FirstExpression);
        var t2 = Tipo(b.SecondExpression);
        if (t1 == null || t1.Grupo == Grupo.Nulo) return t2;
        if (t2 == null || t2.Grupo == Grupo.Nulo) return t1;
        if (t1.Grupo == Grupo.Texto && t2.Grupo == Grupo.Texto)
            return TipoSql.De((t1.Nome.StartsWith("n") || t2.Nome.StartsWith("n") ? "nvarchar(" : "varchar(") + (t1.Tamanho < 0 || t2.Tamanho < 0 ? "max" : Math.Min(8000, t1.Tamanho + t2.Tamanho).ToString()) + ")");
        if (t1.Grupo == Grupo.Data) return t1;
        if (t1.Grupo == Grupo.Decimal && t2.Grupo is Grupo.Decimal or Grupo.Inteiro or Grupo.Bit || t2.Grupo == Grupo.Decimal && t1.Grupo is Grupo.Inteiro or Grupo.Bit)
        {
            int e1 = t1.Grupo == Grupo.Decimal ? t1.Escala : 0, e2 = t2.Grupo == Grupo.Decimal ? t2.Escala : 0;
            int escala = b.BinaryExpressionType switch
            {
                BinaryExpressionType.Multiply => e1 + e2,
                BinaryExpressionType.Divide => Math.Max(6, e1 + e2),
                _ => Math.Max(e1, e2)
            };
            // Precision is always 38 here and division's scale is max(6, e1 + e2), whereas SQL
            // Server derives both from the operands, giving division the scale max(6, s1 + p2 +
            // 1).
            return TipoSql.Decimal(38, escala);
        }
        var maior = TipoSql.Maior(t1, t2);
        return maior.Grupo == Grupo.Texto ? (t1.Numerico ? t1 : t2) : maior.Grupo == Grupo.Bit ? TipoSql.De("int") : maior;
    }

    TipoSql TipoFuncao(FunctionCall f)
    {
        var p = f.Parameters;
        TipoSql Arg(int i) => i < p.Count ? Tipo(p[i]) : null;
        switch (f.FunctionName.Value.ToUpperInvariant())
        {
            case "COUNT": case "LEN": case "DATALENGTH": case "DATEDIFF":
                return TipoSql.De("int");
            case "COUNT_BIG": case "ROW_NUMBER": case "RANK": case "DENSE_RANK": return TipoSql.De("bigint");
            case "SUM": case "AVG":
                {
                    var t = Arg(0);
                    // SUM and AVG keep the argument's type apart from decimal and bit, so SUM of
                    // smallint stays smallint and SUM of bit gives int, whereas SQL Server returns
                    // int for the first and rejects bit.
                    return t?.Grupo == Grupo.Decimal && t.Nome == "decimal" ? TipoSql.Decimal(38, Math.Max(t.Escala, f.FunctionName.Value.ToUpperInvariant() == "AVG" ? 6 : 0))
                        : t?.Grupo == Grupo.Bit ? TipoSql.De("int") : t;
                }
            case "MAX": case "MIN": case "ABS": case "ROUND": case "NULLIF": return Arg(0);
            case "ISNULL": return Arg(0) is { Grupo: not Grupo.Nulo } t0 ? t0 : Arg(1);
            // SYSDATETIME is typed datetime and runs as getdate(), whereas SQL Server returns
            // datetime2(7).
            case "GETDATE": case "SYSDATETIME": case "GETUTCDATE": return TipoSql.De("datetime");
            case "DATEADD": return Arg(2) is { Grupo: Grupo.Data } td ? td : TipoSql.De("datetime");
            case "SUBSTRING": case "UPPER": case "LOWER": case "LTRIM": case "RTRIM": case "TRIM": case "REPLACE":
                return Arg(0) is { Grupo: Grupo.Texto } tt ? tt : TipoSql.De("varchar(8000)");
            case "SCOPE_IDENTITY": return TipoSql.Decimal(38, 0);
        }
        return null;
    }

    // ---- statements ----

    /// <summary>A SELECT (with its CTEs) and the columns it returns.</summary>
    public string Consulta(SelectStatement s, out List<Coluna> colunas)
    {
        RegistrarCtes(s.WithCtesAndXmlNamespaces);
        colunas = ColunasDe(s.QueryExpression);
        return Faixa(s.FirstTokenIndex, s.LastTokenIndex, null);
    }

    /// <summary>An expression or predicate evaluated on its own (DECLARE, SET, IF, PRINT).</summary>
    public string Expressao(TSqlFragment e) => "SELECT " + Tr(e);

    /// <summary>
    /// The value written into a column, converted to the column's type as SQL Server would:
    /// dates as ISO text, numbers from text.
    /// </summary>
    string ParaColuna(ScalarExpression valor, TipoSql destino)
    {
        string texto = Tr(valor);
        var origem = Tipo(valor);
        if (destino == null || origem == null || origem.Grupo == Grupo.Nulo) return destino?.Grupo == Grupo.Data && origem == null ? Data(texto, destino) : texto;
        if (destino.Grupo == Grupo.Data && origem.Grupo != Grupo.Data) return Data(texto, destino);
        if (destino.Grupo == Grupo.Data && origem.Nome != destino.Nome) return Data(texto, destino);
        if (destino.Grupo is Grupo.Inteiro or Grupo.Bit && origem.Grupo == Grupo.Texto) return "numi(" + texto + ")";
        if (destino.Grupo is Grupo.Decimal or Grupo.Flutuante && origem.Grupo == Grupo.Texto) return "numd(" + texto + ")";
        return texto;
    }

    static string Data(string texto, TipoSql destino) => destino.Nome == "date" ? "substr(dt(" + texto + "), 1, 10)" : "dt(" + texto + ")";

    public string Insercao(InsertStatement s, out List<Coluna> saida, out string destinoSaida, out List<string> colunasDestinoSaida)
    {
        var spec = s.InsertSpecification;
        RegistrarCtes(s.WithCtesAndXmlNamespaces);
        string tabela = spec.Target switch
        {
            NamedTableReference n => n.SchemaObject.BaseIdentifier.Value,
            VariableTableReference v => v.Variable.Name,
            _ => throw new ErroSql(102, "INSERT target not supported by this server.", 15)
        };
        var colunasTabela = executor.Colunas(tabela);
        var nomes = spec.Columns.Count > 0
            ? spec.Columns.Select(c => c.MultiPartIdentifier.Identifiers[^1].Value).ToList()
            : colunasTabela.Where(c => !c.Identidade).Select(c => c.Nome).ToList();
        var tipos = nomes.Select(n => colunasTabela.FirstOrDefault(c => c.Nome.Equals(n, StringComparison.OrdinalIgnoreCase)).Tipo).ToList();
        var sb = new StringBuilder("INSERT INTO " + Aspas(NomeTabela(tabela)));
        switch (spec.InsertSource)
        {
            case ValuesInsertSource v when v.IsDefaultValues:
                sb.Append(" DEFAULT VALUES");
                break;
            case ValuesInsertSource v:
                sb.Append(" (" + string.Join(", ", nomes.Select(Aspas)) + ") VALUES ");
                sb.Append(string.Join(", ", v.RowValues.Select(r =>
                {
                    if (r.ColumnValues.Count != nomes.Count)
                        throw new ErroSql(r.ColumnValues.Count > nomes.Count ? 110 : 109, "There are " + (r.ColumnValues.Count > nomes.Count ? "more" : "fewer") + " columns in the INSERT statement than values specified in the VALUES clause.");
                    // DEFAULT in VALUES inserts NULL, whereas SQL Server inserts the column's
                    // default.
                    return "(" + string.Join(", ", r.ColumnValues.Select((x, i) => x is DefaultLiteral ? "NULL" : ParaColuna(x, tipos[i]))) + ")";
                })));
                break;
            case SelectInsertSource sel:
                sb.Append(" (" + string.Join(", ", nomes.Select(Aspas)) + ") " + Tr(sel.Select));
                break;
            default:
                throw new ErroSql(102, "INSERT ... EXEC is not supported by this server.", 15);
        }
        sb.Append(Retorno(spec.OutputClause?.SelectColumns ?? spec.OutputIntoClause?.SelectColumns, tabela, out saida));
        destinoSaida = spec.OutputIntoClause?.IntoTable switch
        {
            VariableTableReference v => v.Variable.Name,
            NamedTableReference n => n.SchemaObject.BaseIdentifier.Value,
            _ => null
        };
        colunasDestinoSaida = spec.OutputIntoClause?.IntoTableColumns.Select(c => c.MultiPartIdentifier.Identifiers[^1].Value).ToList();
        return sb.ToString();
    }

    string Retorno(IList<SelectElement> colunas, string tabela, out List<Coluna> saida)
    {
        saida = null;
        if (colunas == null) return "";
        EmpilharFonte(tabela, tabela);
        emOutput = true;
        try
        {
            saida = new List<Coluna>();
            var partes = new List<string>();
            foreach (var e in colunas)
            {
                if (e is SelectScalarExpression x)
                {
                    saida.Add(new Coluna(x.ColumnName?.Value ?? (x.Expression as ColumnReferenceExpression)?.MultiPartIdentifier.Identifiers[^1].Value ?? "", Tipo(x.Expression)));
                    partes.Add(Tr(x.Expression));
                }
                else
                {
                    foreach (var c in executor.Colunas(tabela)) { saida.Add(new Coluna(c.Nome, c.Tipo)); partes.Add(Aspas(c.Nome)); }
                }
            }
            return " RETURNING " + string.Join(", ", partes);
        }
        finally { emOutput = false; Desempilhar(); }
    }

    public string Atualizacao(UpdateStatement s, out List<Coluna> saida)
    {
        var spec = s.UpdateSpecification;
        RegistrarCtes(s.WithCtesAndXmlNamespaces);
        // UPDATE ... FROM is refused and a TOP on UPDATE is never read, whereas SQL Server
        // supports the first and limits the rows by the second.
        if (spec.FromClause != null) throw new ErroSql(102, "UPDATE ... FROM is not supported by this server.", 15);
        var alvo = spec.Target as NamedTableReference ?? throw new ErroSql(102, "UPDATE target not supported by this server.", 15);
        string tabela = alvo.SchemaObject.BaseIdentifier.Value;
        var colunasTabela = executor.Colunas(tabela);
        EmpilharFonte(alvo.Alias?.Value ?? tabela, tabela);
        try
        {
            var sets = new List<string>();
            foreach (var set in spec.SetClauses)
            {
                if (set is not AssignmentSetClause a || a.Column == null) throw new ErroSql(102, "SET clause not supported by this server.", 15);
                string coluna = a.Column.MultiPartIdentifier.Identifiers[^1].Value;
                var tipo = colunasTabela.FirstOrDefault(c => c.Nome.Equals(coluna, StringComparison.OrdinalIgnoreCase)).Tipo;
                string valor = ParaColuna(a.NewValue, tipo);
                if (a.AssignmentKind != AssignmentKind.Equals)
                    valor = Aspas(coluna) + (a.AssignmentKind == AssignmentKind.AddEquals && tipo?.Grupo == Grupo.Texto ? " || " : a.AssignmentKind switch
                    {
                        AssignmentKind.AddEquals => " + ",
                        AssignmentKind.SubtractEquals => " - ",
                        AssignmentKind.MultiplyEquals => " * ",
                        _ => " / "
                    }) + "(" + valor + ")";
                sets.Add(Aspas(coluna) + " = " + valor);
            }
            string sql = "UPDATE " + Tr(alvo) + " SET " + string.Join(", ", sets)
                + (spec.WhereClause != null ? " " + Tr(spec.WhereClause) : "");
            return sql + Retorno(spec.OutputClause?.SelectColumns, tabela, out saida);
        }
        finally { Desempilhar(); }
    }

    public string Exclusao(DeleteStatement s, out List<Coluna> saida)
    {
        var spec = s.DeleteSpecification;
        RegistrarCtes(s.WithCtesAndXmlNamespaces);
        // DELETE ... FROM is refused and a TOP on DELETE is never read, whereas SQL Server
        // supports both.
        if (spec.FromClause != null) throw new ErroSql(102, "DELETE ... FROM is not supported by this server.", 15);
        var alvo = spec.Target as NamedTableReference ?? throw new ErroSql(102, "DELETE target not supported by this server.", 15);
        string tabela = alvo.SchemaObject.BaseIdentifier.Value;
        EmpilharFonte(alvo.Alias?.Value ?? tabela, tabela);
        try
        {
            return "DELETE FROM " + Tr(alvo) + (spec.WhereClause != null ? " " + Tr(spec.WhereClause) : "")
                + Retorno(spec.OutputClause?.SelectColumns, tabela, out saida);
        }
        finally { Desempilhar(); }
    }

    /// <summary>
    /// CREATE TABLE with the T-SQL type names kept as SQLite's declared types; text columns
    /// compare case-insensitively; an IDENTITY column becomes SQLite's INTEGER PRIMARY KEY.
    /// </summary>
    public string CriarTabela(string nome, TableDefinition def, bool temporaria)
    {
        var identidade = def.ColumnDefinitions.FirstOrDefault(c => c.IdentityOptions != null);
        var partes = new List<string>();
        foreach (var c in def.ColumnDefinitions)
        {
            if (c.ComputedColumnExpression != null) throw new ErroSql(102, "Computed columns are not supported by this server.", 15);
            var tipo = TipoDe(c.DataType);
            var sb = new StringBuilder(Aspas(c.ColumnIdentifier.Value) + " ");
            // IDENTITY's seed and increment are ignored, so numbering starts at 1 and steps by 1
            // as SQLite's AUTOINCREMENT does, whatever values the declaration gives.
            if (c == identidade) sb.Append("INTEGER PRIMARY KEY AUTOINCREMENT");
            else
            {
                sb.Append(tipo.ToString());
                foreach (var r in c.Constraints)
                {
                    if (r is NullableConstraintDefinition n && !n.Nullable) sb.Append(" NOT NULL");
                    if (r is UniqueConstraintDefinition u) sb.Append(u.IsPrimaryKey ? " PRIMARY KEY" : " UNIQUE");
                }
                if (c.DefaultConstraint != null) sb.Append(" DEFAULT (" + Tr(c.DefaultConstraint.Expression) + ")");
                if (tipo.Grupo == Grupo.Texto) sb.Append(" COLLATE CI");
            }
            partes.Add(sb.ToString());
        }
        // Only UNIQUE and PRIMARY KEY table constraints are kept, and columns keep only NOT NULL,
        // UNIQUE and PRIMARY KEY, so CHECK and FOREIGN KEY constraints, which SQL Server enforces,
        // are dropped.
        foreach (var r in def.TableConstraints.OfType<UniqueConstraintDefinition>())
        {
            var cols = r.Columns.Select(x => x.Column.MultiPartIdentifier.Identifiers[^1].Value).ToList();
            if (identidade != null && cols.Count == 1 && cols[0].Equals(identidade.ColumnIdentifier.Value, StringComparison.OrdinalIgnoreCase)) continue;
            partes.Add((r.IsPrimaryKey ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", cols.Select(Aspas)) + ")");
        }
        return "CREATE " + (temporaria ? "TEMP " : "") + "TABLE " + Aspas(NomeTabela(nome)) + " (" + string.Join(", ", partes) + ")";
    }
}
