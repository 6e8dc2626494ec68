/*
 * Reads purchase entries and their stored supplier NF-e XML from SQL Server so that items can be
 * returned, and persists the return context of an outgoing note. Each public query opens its own
 * connection cloned from a template; the transactional overloads take a caller's connection and
 * transaction instead. CarregarEntrada is the core: it resolves the XML, supplier, product links,
 * entry rows, tax rule and remaining balance per item. Per-item problems become a block message on
 * that item rather than an exception. ValidarOrigem re-runs that loading inside the saving
 * transaction and compares it with the stored context. BloquearEmpresa serialises saves per
 * company before SalvarContexto replaces the stored rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Principal.Classes
{
    /// <summary>
    /// Holds only a connection template and no other state; every operation gets a fresh
    /// SqlConnection from it, so one instance can serve several calls without sharing an open
    /// connection.
    /// </summary>
    public sealed class DevolucaoXmlRepositorio
    {
        /// <summary>
        /// Never opened itself; it is only cloned, so its connection string is the only thing that
        /// matters.
        /// </summary>
        private readonly SqlConnection conexaoModelo;

        public DevolucaoXmlRepositorio(string connectionString)
        {
            conexaoModelo = new SqlConnection(connectionString);
        }

        public DevolucaoXmlRepositorio(SqlConnection conexaoOriginal)
        {
            if (conexaoOriginal == null) throw new ArgumentNullException("conexaoOriginal");
            // Cloning SqlConnection copies the connection string, not the open state, so the
            // caller's connection can be open, closed or later disposed without affecting this
            // repository.
            conexaoModelo = (SqlConnection)((ICloneable)conexaoOriginal).Clone();
        }

        private SqlConnection CriarConexao()
        {
            // Returns a new, closed connection with the template's connection string.
            return (SqlConnection)((ICloneable)conexaoModelo).Clone();
        }

        /// <summary>
        /// Returns an open connection that the caller owns and must dispose. If Open fails, the
        /// clone is disposed here before the exception propagates.
        /// </summary>
        public SqlConnection Abrir()
        {
            SqlConnection conexao = CriarConexao();
            try
            {
                conexao.Open();
                return conexao;
            }
            catch
            {
                conexao.Dispose();
                throw;
            }
        }

        public static SqlCommand Comando(SqlConnection c, SqlTransaction t, string sql, params object[] parametros)
        {
            SqlCommand cmd = new SqlCommand(sql, c, t);
            // A null value is sent as DBNull.Value, because AddWithValue with a null value would
            // leave the parameter without a value.
            for (int i = 0; i < parametros.Length; i += 2) cmd.Parameters.AddWithValue((string)parametros[i], parametros[i + 1] ?? DBNull.Value);
            return cmd;
        }

        /// <summary>
        /// Lists up to 300 entries, newest first, that can serve as a return origin. Each needs an
        /// active supplier, a non-blank XML key, at least one EntradaD row in the same company, and
        /// a non-empty stored XML for that key. An empty cnpjFornecedor skips the supplier filter.
        /// Otherwise it is compared with the supplier CPF after removing '.', '/', '-', spaces and
        /// commas. An empty search matches everything. Otherwise it matches a substring of the
        /// supplier name, the exact note number as text, or the exact access key.
        /// </summary>
        public DataTable ListarEntradas(int empresa, string pesquisa, string cnpjFornecedor)
        {
            using (SqlConnection c = Abrir())
            using (SqlCommand cmd = Comando(c, null, @"
SELECT TOP (300) e.Codigo, e.DataEntrada, e.NumeroNota, e.NomeFornecedor,
 e.ChaveXML, e.TotalEntrada, e.CodFornecedor
FROM EntradaC e
INNER JOIN Fornecedor f ON f.Codigo=e.CodFornecedor AND f.Inativo='N'
WHERE e.CodEmp=@empresa AND NULLIF(LTRIM(RTRIM(e.ChaveXML)),'') IS NOT NULL
 AND EXISTS (SELECT 1 FROM EntradaD d WHERE d.CodigoEntradaC=e.Codigo AND d.CodEmp=@empresa)
 AND EXISTS (SELECT 1 FROM NotaFiscalFornecedor n
  WHERE n.CodEmp=e.CodEmp AND n.Chave=e.ChaveXML AND NULLIF(CONVERT(nvarchar(max),n.XML),'') IS NOT NULL)
 AND (@cnpj='' OR REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(f.CPF,'.',''),'/',''),'-',''),' ',''),',','')=@cnpj)
 AND (@pesquisa='' OR e.NomeFornecedor LIKE @like OR CONVERT(varchar(30),e.NumeroNota)=@pesquisa OR e.ChaveXML=@pesquisa)
ORDER BY e.DataEntrada DESC,e.Codigo DESC", "@empresa", empresa, "@pesquisa", pesquisa.Trim(), "@like", "%"+pesquisa.Trim()+"%", "@cnpj", cnpjFornecedor ?? ""))
            using (SqlDataAdapter a = new SqlDataAdapter(cmd)) { DataTable t = new DataTable(); a.Fill(t); return t; }
        }

        /// <summary>
        /// Public entry point that opens its own connection and runs the shared loader without a
        /// transaction.
        /// </summary>
        public NotaOrigemDevolucao CarregarEntrada(int empresa, int entrada, string cnpjEmpresa, string cnpjAtual, int notaAtual)
        {
            using (SqlConnection c = Abrir())
                return CarregarEntrada(c, null, empresa, entrada, cnpjEmpresa, cnpjAtual, notaAtual);
        }

        /// <summary>
        /// Builds the return origin for one entry. Entry-level failures (missing entry or XML, key
        /// or supplier mismatch, existing untracked return notes) stop the whole load. Item-level
        /// failures are caught and stored as that item's Bloqueio. notaAtual excludes the note
        /// being edited from the reservation checks, so its own quantities do not reduce its
        /// balance.
        /// </summary>
        private NotaOrigemDevolucao CarregarEntrada(SqlConnection c, SqlTransaction tx, int empresa, int entrada, string cnpjEmpresa, string cnpjAtual, int notaAtual)
        {
            string xml = null, chave = null;
            int fornecedor = 0;
            // The subquery picks the newest stored XML (highest Codigo) for the entry's key,
            // ignoring empty XML rows.
            using (SqlCommand cmd = Comando(c, tx, @"
SELECT e.ChaveXML,e.CodFornecedor,
 (SELECT TOP (1) CONVERT(nvarchar(max),n.XML) FROM NotaFiscalFornecedor n
  WHERE n.CodEmp=e.CodEmp AND n.Chave=e.ChaveXML AND NULLIF(CONVERT(nvarchar(max),n.XML),'') IS NOT NULL ORDER BY n.Codigo DESC) Xml
FROM EntradaC e WHERE e.CodEmp=@empresa AND e.Codigo=@entrada", "@empresa", empresa, "@entrada", entrada))
            using (SqlDataReader r = cmd.ExecuteReader())
            {
                DevolucaoXml.Exigir(r.Read(), "Entrada nao encontrada nesta empresa.");
                chave = Convert.ToString(r["ChaveXML"]).Trim();
                xml = Convert.ToString(r["Xml"]);
                fornecedor = Convert.ToInt32(r["CodFornecedor"]);
            }
            DevolucaoXml.Exigir(!string.IsNullOrWhiteSpace(xml), "XML nao encontrado ou vazio em NotaFiscalFornecedor para a chave "+chave+" e empresa "+empresa+".");
            NotaOrigemDevolucao origem = NotaOrigemDevolucao.Carregar(xml, cnpjEmpresa);
            origem.CodigoEntrada = entrada; origem.CodigoFornecedor = fornecedor;
            // The key read from the XML must equal EntradaC.ChaveXML after trimming. This guards
            // against a stored XML that belongs to a different note.
            DevolucaoXml.Exigir(origem.Chave == chave, "Chave da entrada diverge do XML gravado.");
            // cnpjAtual is empty when starting a new return. When revalidating, it is the supplier
            // CNPJ already recorded, and the XML must still match it.
            DevolucaoXml.Exigir(string.IsNullOrEmpty(cnpjAtual) || origem.CnpjFornecedor == cnpjAtual, "A nota pertence a outro CNPJ de fornecedor.");
            // Loaded once per entry and reused for every item's tax lookup, since all items share
            // the same supplier UF and taxpayer type.
            DataRow fornecedorCadastro = BuscarFornecedor(c, tx, fornecedor, origem.CnpjFornecedor);
            List<string> devolucoesExistentes = new List<string>();
            // Looks for return-purpose notes referencing this key that have no
            // NotaFiscalDevolucaoXml row. Such notes reserve quantities that the per-item balance
            // below cannot see, so any hit blocks the whole entry. At most ten are listed in the
            // message.
            using (SqlCommand cmd = Comando(c, tx, @"
SELECT DISTINCT TOP (10) n.Codigo,n.NumeroNota,n.Status,n.ModeloNota
FROM NotaFiscalChaveReferenciada r
INNER JOIN NotaFiscalC n ON n.Codigo=r.CodNotaFiscalC AND n.CodEmp=r.CodEmp
WHERE r.CodEmp=@empresa AND r.ChaveReferenciada=@chave AND n.Codigo<>@atual
AND n.Finalidade=@finalidade AND n.Status NOT IN ('CANCELADA','INUTILIZADA')
AND NOT EXISTS(SELECT 1 FROM NotaFiscalDevolucaoXml x WHERE x.CodEmp=n.CodEmp AND x.CodNotaFiscalC=n.Codigo)
ORDER BY n.Codigo DESC", "@empresa", empresa, "@chave", origem.Chave, "@atual", notaAtual, "@finalidade", "DEVOLUÇÃO"))
            using (SqlDataReader r = cmd.ExecuteReader())
                while (r.Read()) devolucoesExistentes.Add("Codigo "+Convert.ToString(r["Codigo"])+" | Nota "+Convert.ToString(r["NumeroNota"])+" | Status "+Convert.ToString(r["Status"])+" | Modelo "+Convert.ToString(r["ModeloNota"]));
            DevolucaoXml.Exigir(devolucoesExistentes.Count == 0, "Existe nota com finalidade de devolucao referenciando esta chave, sem controle de saldo por item. Isso tambem inclui notas PENDENTES; nao significa necessariamente uma devolucao autorizada."+Environment.NewLine+"Empresa: "+empresa+" | Chave: "+origem.Chave+Environment.NewLine+string.Join(Environment.NewLine,devolucoesExistentes)+Environment.NewLine+"Confira os registros acima. Se for um rascunho, abra a nota pendente para revisar. Se a referencia estiver incorreta, corrija-a no cadastro da nota antes de tentar novamente.");
            // Items are resolved independently. A failure in one item marks only that item and
            // lets the loop continue with the next.
            foreach (ItemDevolucaoXml item in origem.Itens)
            {
                item.CodigoEntrada = entrada;
                // The flag is true whenever the original item carried a positive vIPI.
                // ValidarConteudoOrigem later requires this flag to be unchanged.
                item.IpiComoDevolvido = DevolucaoXml.Numero(DevolucaoXml.Ler(item.XmlOriginal), "imposto/IPI/IPITrib/vIPI") > 0;
                try
                {
                    // The supplier's product code from the XML must map to exactly one active
                    // product. Zero or two matching links block the item.
                    using (SqlCommand cmd = Comando(c, tx, @"
SELECT pf.CodProduto,pf.QuantidadeEmbalagem,p.PermiteDecimal FROM ProdutoFornecedor pf
INNER JOIN Produto p ON p.Codigo=pf.CodProduto AND p.Ativo='S'
WHERE pf.CodFornecedor=@fornecedor AND CONVERT(varchar(100),pf.CodProdutoFornecedor)=@produto",
                        "@fornecedor", fornecedor, "@produto", item.CodigoFornecedorProduto))
                    using (SqlDataReader r = cmd.ExecuteReader())
                    {
                        DevolucaoXml.Exigir(r.Read(), "Produto sem vinculo em ProdutoFornecedor.");
                        item.CodigoProduto = Convert.ToInt32(r["CodProduto"]); item.PermiteDecimalEstoque = Convert.ToString(r["PermiteDecimal"])!="N";
                        DevolucaoXml.Exigir(!r.Read(), "Mais de um vinculo de produto para este fornecedor/codigo.");
                    }
                    // encontrou detects a second EntradaD row for the same XML item.
                    // quantidadeEstoque keeps the entry quantity in stock units.
                    decimal quantidadeEstoque = 0; bool encontrou = false;
                    using (SqlCommand cmd = Comando(c, tx, @"
SELECT Codigo,Quantidade,CONVERT(varchar(100),Iten) ItemOriginal FROM EntradaD
WHERE CodigoEntradaC=@entrada AND CodEmp=@empresa AND CodProduto=@produto", "@entrada", entrada, "@empresa", empresa, "@produto", item.CodigoProduto))
                    using (SqlDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                        {
                            int itemEntrada;
                            // EntradaD rows whose Iten is not an integer, or is a different XML
                            // item number, are skipped, so only rows for this item's original
                            // number count.
                            if (!int.TryParse(Convert.ToString(r["ItemOriginal"]), NumberStyles.Integer, CultureInfo.InvariantCulture, out itemEntrada) || itemEntrada != item.ItemOriginal) continue;
                            DevolucaoXml.Exigir(!encontrou, "Quantidade de entrada invalida ou item de entrada ambiguo.");
                            encontrou = true; item.CodigoEntradaItem = Convert.ToInt32(r["Codigo"]); quantidadeEstoque = Convert.ToDecimal(r["Quantidade"]);
                            DevolucaoXml.Exigir(quantidadeEstoque > 0, "Quantidade de entrada invalida ou item de entrada ambiguo.");
                        }
                    DevolucaoXml.Exigir(encontrou, "Item original nao localizado em EntradaD.Iten. Confirme como a importacao grava a numeracao.");
                    // Stock units per XML unit. For example, 24 units entered for an XML quantity
                    // of 2 gives a factor of 12.
                    item.FatorEstoque = quantidadeEstoque / item.QuantidadeOriginal;
                    CarregarTributacaoItem(c, tx, item, empresa, fornecedorCadastro);
                    // Balance = original quantity minus quantities on other active return notes.
                    // For example, 10 - 4 = 6. If 12 are already reserved, the result is -2, which
                    // is clamped to 0 below and blocks the item.
                    item.Saldo = item.QuantidadeOriginal - QuantidadeReservada(c, tx, empresa, item.Chave, item.ItemOriginal, notaAtual);
                    // Snapshot of the amounts already reserved, stored on the item. ValidarOrigem
                    // compares it as a string to detect concurrent returns.
                    item.XmlValoresAnteriores = ValoresReservados(c, tx, empresa, item.Chave, item.ItemOriginal, notaAtual);
                    if (item.Saldo < 0) item.Saldo = 0;
                    if (item.Saldo == 0) item.Bloqueio = "Item sem saldo para devolucao.";
                }
                catch (InvalidOperationException ex) { item.Bloqueio = ex.Message; }
            }
            return origem;
        }

        /// <summary>
        /// Picks the single return-type (tipo 2) tax rule for the product's tax group whose UF and
        /// taxpayer type equal the supplier's. It sets CFOP, its description and the ICMS CST/CSOSN
        /// on the item. Missing supplier data, no match, several matches or an empty CST each block
        /// the item with a message that carries the lookup context.
        /// </summary>
        private static void CarregarTributacaoItem(SqlConnection c, SqlTransaction tx, ItemDevolucaoXml item, int empresa, DataRow fornecedor)
        {
            string uf = Convert.ToString(fornecedor["UF"]).Trim().ToUpperInvariant();
            string contribuinte = Convert.ToString(fornecedor["CodTipoContribuinte"]).Trim();
            string contexto = "Produto "+item.CodigoProduto+" | Empresa "+empresa+" | Tipo de nota 2 | UF "+(uf==""?"nao informada":uf)+" | Contribuinte "+(contribuinte==""?"nao informado":contribuinte);
            DevolucaoXml.Exigir(uf != "" && contribuinte != "", contexto+". Complete UF e tipo de contribuinte no cadastro do fornecedor.");
            using (SqlCommand cmd = Comando(c, tx, @"
SELECT b.UF,b.CodTipoContribuinte,b.CFOP,b.CSOSN,c.Descricao
FROM Produto p INNER JOIN TributacaoD b ON b.CodTributacaoC=p.CodTributacao
LEFT JOIN CFOP c ON c.CFOP=b.CFOP
WHERE p.Codigo=@produto AND b.CodEmp=@empresa AND b.CodTipoNotaFiscal=2",
                "@produto",item.CodigoProduto, "@empresa",empresa))
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            {
                DataTable tabela = new DataTable(); adapter.Fill(tabela);
                // UF is compared case-insensitively after trimming, while the taxpayer type must
                // match exactly after trimming.
                List<DataRow> regras = tabela.Rows.Cast<DataRow>().Where(r =>
                    string.Equals(Convert.ToString(r["UF"]).Trim(), uf, StringComparison.OrdinalIgnoreCase) &&
                    Convert.ToString(r["CodTipoContribuinte"]).Trim()==contribuinte).ToList();
                // Lists at most eight distinct UF/taxpayer pairs that exist, to show the user
                // which combinations are registered.
                string regrasCadastradas = string.Join("; ",
                    tabela.Rows.Cast<DataRow>()
                        .Select(r => Convert.ToString(r["UF"]).Trim() + "/contribuinte " +
                            Convert.ToString(r["CodTipoContribuinte"]).Trim())
                        .Distinct().Take(8));
                DevolucaoXml.Exigir(regras.Count>0, contexto+". Sem tributacao correspondente em TributacaoD. "+
                    (tabela.Rows.Count==0
                        ? "Nenhuma regra tipo 2 nesta empresa para a tributacao vinculada ao produto."
                        : "Regras tipo 2 cadastradas: "+regrasCadastradas+".")+
                    " Corrija o cadastro e clique em Atualizar tributacao.");
                DevolucaoXml.Exigir(regras.Count==1, contexto+". Mais de uma regra correspondente em TributacaoD.");
                DataRow regra = regras[0];
                item.Cfop = Convert.ToString(regra["CFOP"]); item.DescricaoCfop = Convert.ToString(regra["Descricao"]);
                string cst = Convert.ToString(regra["CSOSN"]).Trim();
                DevolucaoXml.Exigir(cst!="", contexto + ". CST/CSOSN nao configurado na tributacao tipo 2.");
                item.CodigoTributacaoICMS = cst;
                DevolucaoXmlTributacao.AplicarICMS(DevolucaoXml.Ler(item.XmlOriginal),cst);
            }
        }

        /// <summary>
        /// Opens its own connection. It requires exactly one active supplier with the given code
        /// whose punctuation-stripped CPF equals cnpj, and returns that row with the city's IBGE
        /// code.
        /// </summary>
        public DataRow BuscarFornecedor(int fornecedor, string cnpj)
        { using (SqlConnection c = Abrir()) return BuscarFornecedor(c,null,fornecedor,cnpj); }

        private DataRow BuscarFornecedor(SqlConnection c, SqlTransaction tx, int fornecedor, string cnpj)
        {
            using (SqlCommand cmd = Comando(c,tx,@"
SELECT f.*,ci.IBGE FROM Fornecedor f INNER JOIN Cidade ci ON ci.Codigo=f.CodCidade
WHERE f.Codigo=@fornecedor AND f.Inativo='N'
AND REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(f.CPF,'.',''),'/',''),'-',''),' ',''),',','')=@cnpj","@fornecedor",fornecedor,"@cnpj",cnpj))
            using (SqlDataAdapter a = new SqlDataAdapter(cmd)) { DataTable t = new DataTable(); a.Fill(t); DevolucaoXml.Exigir(t.Rows.Count==1,"Fornecedor da entrada nao confere com o CNPJ do XML ou esta inativo."); return t.Rows[0]; }
        }

        /// <summary>
        /// Sums quantities already reserved for one origin key and item on other return notes that
        /// are not cancelled or voided. COALESCE makes the result 0 when there are none.
        /// </summary>
        private static decimal QuantidadeReservada(SqlConnection c, SqlTransaction tx, int empresa, string chave, int item, int notaAtual)
        {
            using (SqlCommand cmd = Comando(c,tx,@"
SELECT COALESCE(SUM(d.Quantidade),0) FROM NotaFiscalDevolucaoXmlItem d
INNER JOIN NotaFiscalC n ON n.Codigo=d.CodNotaFiscalC AND n.CodEmp=d.CodEmp
WHERE d.CodEmp=@empresa AND d.ChaveOrigem=@chave AND d.ItemOrigem=@item
AND d.CodNotaFiscalC<>@atual AND n.Status NOT IN ('CANCELADA','INUTILIZADA')","@empresa",empresa,"@chave",chave,"@item",item,"@atual",notaAtual))
                return Convert.ToDecimal(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Returns null when the note has no stored return context.
        /// </summary>
        public ContextoDevolucaoXml CarregarContexto(int empresa, int codigoNota)
        { using (SqlConnection c = Abrir()) return CarregarContexto(c,null,empresa,codigoNota); }

        /// <summary>
        /// For every reserved XmlCalculado of the same key and item on other active notes, it adds
        /// up each leaf element whose local name starts with 'v'. The totals are keyed by the
        /// element path. For example, vProd 50 on one note and 30 on another give soma 80 for that
        /// path. The unit values vUnCom and vUnTrib and vAliqProd are not summed.
        /// </summary>
        private static string ValoresReservados(SqlConnection c, SqlTransaction tx, int empresa, string chave, int item, int notaAtual)
        {
            Dictionary<string, decimal> somas = new Dictionary<string, decimal>();
            using (SqlCommand cmd = Comando(c, tx, @"
SELECT CONVERT(nvarchar(max),d.XmlCalculado) Xml FROM NotaFiscalDevolucaoXmlItem d
INNER JOIN NotaFiscalC n ON n.Codigo=d.CodNotaFiscalC AND n.CodEmp=d.CodEmp
WHERE d.CodEmp=@empresa AND d.ChaveOrigem=@chave AND d.ItemOrigem=@item AND d.CodNotaFiscalC<>@atual
AND n.Status NOT IN ('CANCELADA','INUTILIZADA')",
                "@empresa",empresa,"@chave",chave,"@item",item,"@atual",notaAtual))
            using (SqlDataReader leitor = cmd.ExecuteReader())
                while (leitor.Read())
                    foreach (XElement valor in DevolucaoXml.Ler(Convert.ToString(leitor["Xml"])).Descendants().Where(e => !e.HasElements))
                    {
                        string nome = valor.Name.LocalName;
                        if (!nome.StartsWith("v", StringComparison.Ordinal) || nome == "vUnCom" || nome == "vUnTrib" || nome == "vAliqProd") continue;
                        string caminho = ItemDevolucaoXml.Caminho(valor); decimal soma;
                        somas.TryGetValue(caminho,out soma); somas[caminho] = soma+decimal.Parse(valor.Value,CultureInfo.InvariantCulture);
                    }
            // Sorting by path makes the string depend only on the totals, not on row order, so two
            // loads of the same data compare equal.
            return new XElement("Acumulado",somas.OrderBy(p=>p.Key).Select(p=>new XElement("Valor",new XAttribute("caminho",p.Key),new XAttribute("soma",p.Value)))).ToString(SaveOptions.DisableFormatting);
        }

        public static ContextoDevolucaoXml CarregarContexto(SqlConnection c, SqlTransaction tx, int empresa, int codigoNota)
        {
            // The stored context must name this same company and note. Otherwise it is rejected
            // instead of being returned.
            using (SqlCommand cmd=Comando(c,tx,"SELECT CONVERT(nvarchar(max),ContextoXml) FROM NotaFiscalDevolucaoXml WHERE CodEmp=@empresa AND CodNotaFiscalC=@nota","@empresa",empresa,"@nota",codigoNota))
            { object xml=cmd.ExecuteScalar(); if(xml==null||xml==DBNull.Value)return null; ContextoDevolucaoXml contexto=ContextoDevolucaoXml.Desserializar(Convert.ToString(xml)); DevolucaoXml.Exigir(contexto.CodigoEmpresa==empresa && contexto.CodigoNota==codigoNota,"Metadados de devolucao pertencem a outra nota/empresa."); return contexto; }
        }

        /// <summary>
        /// Reloads every entry referenced by the stored context, using the caller's connection and
        /// transaction, and checks that each item is still consistent. The checks cover supplier,
        /// origin link, block state, balance, stock factor, decimal rule, reserved values, CFOP,
        /// IPI treatment, CST and the original item XML.
        /// </summary>
        public void ValidarOrigem(SqlConnection c, SqlTransaction tx, ContextoDevolucaoXml contexto)
        {
            // Items are grouped by entry so that each entry is loaded only once, however many
            // items it contributes.
            foreach (var grupo in contexto.Itens.GroupBy(i => i.CodigoEntrada))
            {
                NotaOrigemDevolucao origem = CarregarEntrada(c, tx, contexto.CodigoEmpresa, grupo.Key, contexto.CnpjEmpresa, contexto.CnpjFornecedor, contexto.CodigoNota);
                DevolucaoXml.Exigir(origem.CodigoFornecedor == contexto.CodigoFornecedor, "Fornecedor da entrada alterado.");
                foreach (ItemDevolucaoXml item in grupo)
                {
                    // SingleOrDefault throws if the reloaded origin has two items with the same
                    // original number.
                    ItemDevolucaoXml atual = origem.Itens.SingleOrDefault(i => i.ItemOriginal == item.ItemOriginal);
                    DevolucaoXml.Exigir(atual != null && atual.Chave == item.Chave && atual.CodigoProduto == item.CodigoProduto && atual.CodigoEntradaItem == item.CodigoEntradaItem, "Vinculo de origem alterado.");
                    DevolucaoXml.Exigir(string.IsNullOrEmpty(atual.Bloqueio), atual.Bloqueio);
                    // The requested quantity must still fit in the current balance. The balance
                    // already excludes this note because CodigoNota is passed as notaAtual.
                    DevolucaoXml.Exigir(item.Quantidade<=atual.Saldo && item.FatorEstoque==atual.FatorEstoque && item.PermiteDecimalEstoque==atual.PermiteDecimalEstoque, "Saldo ou fator/regra de estoque alterado. Reabra a selecao.");
                    DevolucaoXml.Exigir(item.XmlValoresAnteriores==atual.XmlValoresAnteriores,"Outra devolucao alterou os valores reservados. Reabra a selecao.");
                    DevolucaoXml.Exigir(DevolucaoXmlTributacao.CfopValido(item.Cfop),"CFOP informado nao e de devolucao de compra.");
                    ValidarConteudoOrigem(atual,item);
                }
            }
        }

        /// <summary>
        /// Compares the item as reloaded now with the item as stored in the context. It checks the
        /// IPI flag, then the trimmed CST/CSOSN (null treated as empty), then the original item XML
        /// after normalization. On an XML mismatch, the message includes the first difference
        /// found.
        /// </summary>
        private static void ValidarConteudoOrigem(ItemDevolucaoXml atual, ItemDevolucaoXml gravado)
        {
            string identificacao = "Produto "+gravado.CodigoProduto+" | Item XML "+gravado.ItemOriginal;
            DevolucaoXml.Exigir(atual.IpiComoDevolvido==gravado.IpiComoDevolvido, identificacao+". Tratamento do IPI alterado. Reabra a selecao para atualizar a devolucao.");
            string cstAtual = (atual.CodigoTributacaoICMS ?? "").Trim();
            string cstGravado = (gravado.CodigoTributacaoICMS ?? "").Trim();
            DevolucaoXml.Exigir(cstAtual==cstGravado,
                identificacao+". Regra fiscal alterada: CST/CSOSN gravado '"+cstGravado+
                "', atual '"+cstAtual+"'. Reabra a selecao.");
            if (!XmlsDeOrigemEquivalentes(atual.XmlOriginal, gravado.XmlOriginal))
                throw new InvalidOperationException(identificacao+" | Entrada "+gravado.CodigoEntrada+" | Chave "+gravado.Chave+". Conteudo do XML de origem alterado. Reabra a selecao."+Environment.NewLine+DescreverDiferencaOrigem(DevolucaoXml.Ler(atual.XmlOriginal),DevolucaoXml.Ler(gravado.XmlOriginal),"/det"));
        }

        private static string ResumirValorOrigem(string valor)
        {
            // Escapes CR, LF and tab so the value stays on one message line. Values over 160
            // characters are cut to 160 and followed by "...".
            valor = (valor ?? "").Replace("\r","\\r").Replace("\n","\\n").Replace("\t","\\t");
            return valor.Length <= 160 ? valor : valor.Substring(0,160)+"...";
        }

        /// <summary>
        /// Walks both trees in parallel and returns a description of the first difference, or null
        /// when none is found. The order is element name, then attributes (namespace declarations
        /// ignored), then child nodes by position, and finally the child count. Both elements are
        /// normalized in place first.
        /// </summary>
        private static string DescreverDiferencaOrigem(XElement atual, XElement gravado, string caminho)
        {
            NormalizarSerializacaoOrigem(atual); NormalizarSerializacaoOrigem(gravado);
            if (atual.Name != gravado.Name) return caminho+": elemento atual '"+atual.Name+"', selecionado '"+gravado.Name+"'.";
            // Uses the union of attribute names from both sides, so an attribute present on only
            // one side is reported as '[ausente]' on the other.
            foreach (XName nome in atual.Attributes().Concat(gravado.Attributes()).Where(a=>!a.IsNamespaceDeclaration).Select(a=>a.Name).Distinct())
            {
                string antes = (string)atual.Attribute(nome), depois = (string)gravado.Attribute(nome);
                if (antes!=depois) return caminho+"/@"+nome+": atual '"+ResumirValorOrigem(antes??"[ausente]")+"', selecionado '"+ResumirValorOrigem(depois??"[ausente]")+"'.";
            }
            List<XNode> filhosAtual = atual.Nodes().ToList(), filhosGravados = gravado.Nodes().ToList();
            for (int i=0;i<Math.Min(filhosAtual.Count,filhosGravados.Count);i++)
            {
                XElement filhoAtual = filhosAtual[i] as XElement, filhoGravado = filhosGravados[i] as XElement;
                if (filhoAtual != null && filhoGravado != null)
                {
                    // Recurses into child elements pairs, and the first non-null result below
                    // wins. Non-element nodes are compared directly with DeepEquals.
                    string filha = DescreverDiferencaOrigem(filhoAtual,filhoGravado,caminho+"/"+filhoGravado.Name.LocalName);
                    if (filha != null) return filha;
                }
                else if (!XNode.DeepEquals(filhosAtual[i],filhosGravados[i])) return caminho+"/no["+(i+1)+"]: atual '"+ResumirValorOrigem(filhosAtual[i].ToString(SaveOptions.DisableFormatting))+"', selecionado '"+ResumirValorOrigem(filhosGravados[i].ToString(SaveOptions.DisableFormatting))+"'.";
            }
            // When every compared position matches, a differing number of child nodes is still
            // reported as a difference.
            return filhosAtual.Count==filhosGravados.Count ? null : caminho+": quantidade de nos atual "+filhosAtual.Count+", selecionada "+filhosGravados.Count+".";
        }

        private static bool XmlsDeOrigemEquivalentes(string xmlAtual, string xmlGravado)
        {
            // Ignora apenas artefatos de serialização do XML na memória. Qualquer elemento ou valor XML alterado continua bloqueando a devolução.
            XElement atual = DevolucaoXml.Ler(xmlAtual);
            XElement gravado = DevolucaoXml.Ler(xmlGravado);
            // Both parsed trees are normalized before DeepEquals. Namespace declarations and
            // formatting whitespace therefore do not count, but any other node, attribute or text
            // difference does.
            NormalizarSerializacaoOrigem(atual); NormalizarSerializacaoOrigem(gravado);
            return XNode.DeepEquals(atual,gravado);
        }

        /// <summary>
        /// Mutates the element in place. It removes namespace declaration attributes everywhere and
        /// drops text nodes from elements that have child elements, but only when all of that
        /// element's text nodes are plain XText made of spaces, tabs, CR or LF.
        /// </summary>
        private static void NormalizarSerializacaoOrigem(XElement raiz)
        {
            foreach (XElement e in raiz.DescendantsAndSelf())
            {
                e.Attributes().Where(a=>a.IsNamespaceDeclaration).Remove();
                List<XText> textos = e.Nodes().OfType<XText>().ToList();
                // The exact type check keeps XCData nodes, so whitespace-only CDATA is not
                // removed. If any text node in a mixed element is non-whitespace, none of that
                // element's text is removed.
                if (e.HasElements && textos.All(t=>t.GetType()==typeof(XText) && t.Value.All(c=>c==' '||c=='\t'||c=='\r'||c=='\n')))
                    foreach (XText texto in textos) texto.Remove();
            }
        }

        /// <summary>
        /// Takes an exclusive application lock named per company, for example "DevolucaoXml:3",
        /// owned by the transaction and released when the transaction ends. sp_getapplock returns a
        /// negative code if the lock is not granted within 10000 ms, and that raises an error.
        /// </summary>
        public static void BloquearEmpresa(SqlConnection c, SqlTransaction tx, int empresa)
        {
            using (SqlCommand cmd=Comando(c,tx,"DECLARE @r int; EXEC @r=sys.sp_getapplock @Resource=@recurso,@LockMode='Exclusive',@LockOwner='Transaction',@LockTimeout=10000; IF @r<0 RAISERROR('Outra devolucao esta sendo gravada. Tente novamente.',16,1);","@recurso","DevolucaoXml:"+empresa))
                cmd.ExecuteNonQuery();
        }

        public string BuscarDescricaoCfop(string cfop)
        {
            // The CFOP is validated first, and then the lookup uses only its digits.
            DevolucaoXml.Exigir(DevolucaoXmlTributacao.CfopValido(cfop),"CFOP de devolucao invalido."); using(SqlConnection c=Abrir())using(SqlCommand cmd=Comando(c,null,"SELECT Descricao FROM CFOP WHERE CFOP=@cfop","@cfop",DevolucaoXml.Digitos(cfop))){object r=cmd.ExecuteScalar();DevolucaoXml.Exigir(r!=null&&r!=DBNull.Value,"CFOP nao cadastrado no sistema.");return Convert.ToString(r);}
        }

        public static void Inserir(SqlConnection c, SqlTransaction tx, string tabela, IDictionary<string,object> campos)
        {
            string sql = "INSERT INTO "+tabela+" ("+string.Join(",",campos.Keys)+") VALUES ("+string.Join(",",campos.Keys.Select(k=>"@"+k))+"); SELECT CAST(SCOPE_IDENTITY() AS int);";
            using(SqlCommand cmd=new SqlCommand(sql,c,tx)){foreach(var p in campos)cmd.Parameters.AddWithValue("@"+p.Key,p.Value??DBNull.Value);cmd.ExecuteScalar();}
        }

        /// <summary>
        /// Replaces the note's stored return data inside the caller's transaction. It deletes the
        /// item rows and the header, inserts the serialized context, and then inserts one item row
        /// per context item.
        /// </summary>
        public static void SalvarContexto(SqlConnection c, SqlTransaction tx, ContextoDevolucaoXml contexto)
        {
            using(SqlCommand cmd=Comando(c,tx,"DELETE FROM NotaFiscalDevolucaoXmlItem WHERE CodEmp=@empresa AND CodNotaFiscalC=@nota; DELETE FROM NotaFiscalDevolucaoXml WHERE CodEmp=@empresa AND CodNotaFiscalC=@nota;","@empresa",contexto.CodigoEmpresa,"@nota",contexto.CodigoNota))
                cmd.ExecuteNonQuery();
            Inserir(c,tx,"NotaFiscalDevolucaoXml",new Dictionary<string,object>{{"CodEmp",contexto.CodigoEmpresa},{"CodNotaFiscalC",contexto.CodigoNota},{"ContextoXml",contexto.Serializar()}});
            // totais.Itens is read by the same index as contexto.Itens, so each item row's
            // XmlCalculado belongs to the item at that position. Ordem is stored as the position
            // starting at 1.
            TotaisDevolucaoXml totais = new TotaisDevolucaoXml(contexto);
            for(int i=0;i<contexto.Itens.Count;i++){ItemDevolucaoXml item=contexto.Itens[i];Inserir(c,tx,"NotaFiscalDevolucaoXmlItem",new Dictionary<string,object>{{"CodEmp",contexto.CodigoEmpresa},{"CodNotaFiscalC",contexto.CodigoNota},{"ChaveOrigem",item.Chave},{"ItemOrigem",item.ItemOriginal},{"CodigoEntradaC",item.CodigoEntrada},{"CodigoEntradaD",item.CodigoEntradaItem},{"Quantidade",item.Quantidade},{"QuantidadeEstoque",item.QuantidadeEstoque},{"Ordem",i+1},{"XmlCalculado",totais.Itens[i].ToString(SaveOptions.DisableFormatting)}});}
        }
    }
}
