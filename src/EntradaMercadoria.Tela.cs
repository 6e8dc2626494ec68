/*
 * Fills the goods-entry grid from a supplier's NF-e XML. The emitter's CNPJ must match a
 * Fornecedor row, and every det element becomes an ItemEntradaXml in itensPendentesXml before
 * processing starts. insereitemgrid writes each resolved item as a row and advances the row
 * counter and footer totals. atualizaTotais recomputes the money total from the grid itself.
 * limpatela resets all of this shared state, and importaXml calls it first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace Principal
{
    /// <summary>
    /// Goods entry from a supplier's NF-e: reads the XML, queues its items and adds a grid row per
    /// item as ProcessarProximoItemXml resolves each one (EntradaMercadoria.cs).
    /// </summary>
    public partial class EntradaMercadoria : Form
    {
        Conexao conn = new Conexao();
        SqlCommand comando = new SqlCommand();
        /// <summary>Price policy: "M" keeps the markup on the new cost, "V" keeps the sale price.</summary>
        string mantemvalormargem;
        /// <summary>
        /// Invoice-wide discount and other expenses, kept as the XML text in invariant format (e.g.
        /// "12.50"), or "0" when absent.
        /// </summary>
        string descontoimportaxml = "0", outrasdespesasimportaxml = "0";
        /// <summary>"S" once an item was marked as own consumption.</summary>
        string produtoconsumo = "N";
        bool continuaimportando, processandoFilaXml;
        /// <summary>Number of the next grid row; itenrodape and qtdentrada are the totals shown.</summary>
        int iten = 1;
        /// <summary>
        /// Both are reset to 0 by limpatela; insereitemgrid is the only place here that adds to
        /// them.
        /// </summary>
        decimal itenrodape, qtdentrada;
        private List<ItemEntradaXml> itensPendentesXml = new List<ItemEntradaXml>();

        public EntradaMercadoria()
        {
            InitializeComponent();
        }

        private void EntradaMercadoria_Load(object sender, EventArgs e)
        {
            // Binds comando to the connection returned here and closes it at once; each query
            // below calls conn.conectar() before executing.
            comando.Connection = conn.conectar();
            conn.desconectar();
            mantemvalormargem = new BuscaParametroDinamico().buscaParametroDinamico("MantemValorMargem", parametros.CodEmpresa, "ENTRADA",
                "Preço na entrada: M mantém a margem, V mantém o preço de venda", "M");
            atualizaTotais();
        }

        private void btnAbrirXml_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialogo = new OpenFileDialog { Filter = "XML da NF-e (*.xml)|*.xml|Todos os Arquivos (*.*)|*.*" })
                if (dialogo.ShowDialog() == DialogResult.OK)
                    importaXml(dialogo.FileName);
        }

        /// <summary>
        /// Reads the NF-e (nfeProc or NFe): the supplier by the emitter's CNPJ, then one queued item
        /// per det with its values as the XML writes them, and starts the queue.
        /// </summary>
        void importaXml(string arquivo)
        {
            // Clears the previous entry first, so a failed import below leaves an empty screen
            // rather than old rows.
            limpatela();
            XNamespace ns = "http://www.portalfiscal.inf.br/nfe";
            XElement infNFe;
            try
            {
                // Descendants finds infNFe whether the root is nfeProc or NFe; a file without it
                // gives null.
                infNFe = XDocument.Load(arquivo).Descendants(ns + "infNFe").FirstOrDefault();
            }
            catch (XmlException)
            {
                // Only malformed XML is turned into the message; a missing or unreadable file
                // throws out of the handler.
                infNFe = null;
            }
            if (infNFe == null)
            {
                MessageBox.Show("O arquivo não é o XML de uma NF-e!", "Entrada de Mercadoria", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // A missing element or parent gives "" for text and "0" for numbers, so optional
            // groups such as IPI need no null checks. Decimal uses InvariantCulture because the
            // XML writes "10.5000", not "10,5000".
            string Texto(XElement e, string nome) => (string)e?.Element(ns + nome) ?? "";
            string Numero(XElement e, string nome) => (string)e?.Element(ns + nome) ?? "0";
            decimal Decimal(XElement e, string nome) => decimal.Parse(Numero(e, nome), CultureInfo.InvariantCulture);

            XElement emitente = infNFe.Element(ns + "emit");
            try
            {
                // Cleared because the same command still holds earlier queries' parameters.
                comando.Parameters.Clear();
                comando.CommandText = "SELECT Codigo, Nome FROM Fornecedor WHERE CNPJ = @CNPJ";
                comando.Parameters.AddWithValue("@CNPJ", Texto(emitente, "CNPJ"));
                conn.desconectar();
                conn.conectar();
                using (SqlDataReader dr = comando.ExecuteReader())
                    if (dr.Read())
                    {
                        txbCodFornecedor.Text = dr["Codigo"].ToString();
                        txbFornecedor.Text = dr["Nome"].ToString();
                    }
            }
            finally
            {
                conn.desconectar();
            }
            // limpatela emptied these fields, so an empty code means no Fornecedor row had this
            // CNPJ; the queue is also empty and nothing is processed.
            if (txbCodFornecedor.Text == "")
            {
                MessageBox.Show("Fornecedor " + Texto(emitente, "xNome") + " (CNPJ " + Texto(emitente, "CNPJ") + ") não cadastrado!", "Entrada de Mercadoria", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            XElement total = infNFe.Element(ns + "total")?.Element(ns + "ICMSTot");
            descontoimportaxml = Numero(total, "vDesc");
            outrasdespesasimportaxml = Numero(total, "vOutro");
            var itens = infNFe.Elements(ns + "det").ToList();
            // Sum of qCom over all items, e.g. 10 and 2.5 give 12.5; every queued item gets this
            // same value.
            decimal quantidadeItens = itens.Sum(d => Decimal(d.Element(ns + "prod"), "qCom"));
            foreach (XElement det in itens)
            {
                XElement prod = det.Element(ns + "prod");
                XElement imposto = det.Element(ns + "imposto");
                // The child of ICMS is named by tax situation (e.g. ICMS00 or ICMSSN102), so the
                // first child is taken whatever its name.
                XElement icms = imposto?.Element(ns + "ICMS")?.Elements().FirstOrDefault();
                // Only IPITrib is read; when the item has another IPI group, the IPI values below
                // come out 0.
                XElement ipi = imposto?.Element(ns + "IPI")?.Element(ns + "IPITrib");
                // "SEM GTIN" in cEAN means the item has no barcode, so it is stored as empty.
                string ean = Texto(prod, "cEAN");
                // Quantities and prices stay as the XML's invariant text; only the ICMS and IPI
                // bases and values are parsed here. Cst concatenates orig with CST or CSOSN, e.g.
                // "0" and "00" give "000", and "0" and "102" give "0102".
                itensPendentesXml.Add(new ItemEntradaXml
                {
                    CodigoProdutoNota = Texto(prod, "cProd"),
                    CodigoBarraNota = ean == "SEM GTIN" ? "" : ean,
                    NomeProdutoNota = Texto(prod, "xProd"),
                    NcmNota = Texto(prod, "NCM"),
                    NcmXml = Texto(prod, "NCM"),
                    Cfop = Texto(prod, "CFOP"),
                    UnidadeNota = Texto(prod, "uCom"),
                    QuantidadeNota = Numero(prod, "qCom"),
                    CustoNota = Numero(prod, "vUnCom"),
                    TotalProduto = Numero(prod, "vProd"),
                    DescontoNota = Numero(prod, "vDesc"),
                    OutrasDespesasItem = Numero(prod, "vOutro"),
                    CodigoFornecedor = txbCodFornecedor.Text,
                    NomeFornecedor = txbFornecedor.Text,
                    QuantidadeItensNota = quantidadeItens,
                    IcmsStNota = Numero(total, "vST"),
                    IpiNota = Numero(total, "vIPI"),
                    OutrasDespesasNota = Numero(total, "vOutro"),
                    Cst = Texto(icms, "orig") + Texto(icms, "CST") + Texto(icms, "CSOSN"),
                    BaseIcms = Decimal(icms, "vBC"),
                    ValorIcms = Decimal(icms, "vICMS"),
                    IcmsStItem = Numero(icms, "vICMSST"),
                    FundoCombatePobreza = Numero(icms, "vFCPST"),
                    BaseIpi = Decimal(ipi, "vBC"),
                    ValorIpi = Decimal(ipi, "vIPI"),
                    IpiItem = Numero(ipi, "vIPI")
                });
            }
            Text = "Entrada de Mercadoria - NF-e " + Texto(infNFe.Element(ns + "ide"), "nNF");
            continuaimportando = true;
            // Processing starts only after the whole file is queued, with continuaimportando
            // already true.
            ProcessarProximoItemXml();
        }

        /// <summary>Adds the item's row to the grid (columns as ProcessarKitEntradaXml fills them).</summary>
        private ResultadoProcessamentoProduto insereitemgrid(string permiteDecimal, decimal quantidadeEstoque, string unidadeNota, string descricao, string codigo,
            decimal custoUnit, decimal custoTotal, decimal custoUnit2, decimal precoVendaNovo, decimal margem, decimal desconto, decimal estoqueAtual, string ncm,
            string codTributacao, string ncmXml, decimal precoPrazo, decimal baseIpi, decimal valorIpi, decimal baseIcms, decimal valorIcms, string cfop, string cst,
            string icmsStItem, string fcp, string custoNota, decimal custoAnterior, decimal quantidadeNota, ref decimal quantidadeEmbalagem, string codFornecedor,
            string codProdutoFornecedor)
        {
            // Quantidade holds the stock quantity, not the invoice quantity, and Estoque após is
            // stock before plus this entry, e.g. 40 + 24 = 64. Custo nota is the invoice unit cost
            // per stock unit: "24.00" with a packaging of 12 gives 2.000000. The ICMS ST, FCP and
            // note-cost texts use InvariantCulture because they come straight from the XML.
            int linha = dgvProduto.Rows.Add(iten, codigo, descricao, unidadeNota, custoUnit.ToString("N6"), quantidadeEstoque.ToString("N3"), custoTotal.ToString("N2"),
                custoUnit2.ToString("N6"), precoVendaNovo.ToString("N2"), margem.ToString("N2"), (estoqueAtual + quantidadeEstoque).ToString("N3"), desconto.ToString("N2"),
                custoAnterior.ToString("N2"), "", "", precoPrazo.ToString("N2"), baseIpi.ToString("N2"), valorIpi.ToString("N2"), baseIcms.ToString("N2"), valorIcms.ToString("N2"),
                cfop, cst, decimal.Parse(icmsStItem, CultureInfo.InvariantCulture).ToString("N2"), decimal.Parse(fcp, CultureInfo.InvariantCulture).ToString("N2"),
                (decimal.Parse(custoNota, CultureInfo.InvariantCulture) / quantidadeEmbalagem).ToString("N6"), "0", custoAnterior.ToString("N2"), estoqueAtual.ToString("N3"));
            // The Tag marks the row as coming from the XML and keeps the supplier's product code.
            dgvProduto.Rows[linha].Tag = "XML: " + codProdutoFornecedor;
            iten++;
            itenrodape++;
            qtdentrada += quantidadeEstoque;
            atualizaTotais();
            return ResultadoProcessamentoProduto.Concluido;
        }

        void atualizaTotais()
        {
            // The total is recomputed from the Custo total column (index 6) of every row, not kept
            // incrementally.
            decimal total = dgvProduto.Rows.Cast<DataGridViewRow>().Sum(linha => ObterDecimalGrid(linha, 6));
            lblTotais.Text = "Itens: " + itenrodape + "    Quantidade: " + qtdentrada.ToString("N3") + "    Total: " + total.ToString("C2");
        }

        /// <summary>A grid cell's number, written with the current culture's N format.</summary>
        decimal ObterDecimalGrid(DataGridViewRow linha, int coluna)
        {
            // Reverses the grid's N formatting: under a culture such as pt-BR, "1.234,50" parses
            // back to 1234.50. It relies on the cell having been written under the current
            // culture.
            return decimal.Parse(Convert.ToString(linha.Cells[coluna].Value), NumberStyles.Number, CultureInfo.CurrentCulture);
        }

        /// <summary>Back to an empty entry: grid, supplier, queue and totals.</summary>
        void limpatela()
        {
            dgvProduto.Rows.Clear();
            txbCodigo.Text = "";
            txbCodFornecedor.Text = "";
            txbFornecedor.Text = "";
            itensPendentesXml.Clear();
            iten = 1;
            itenrodape = 0;
            qtdentrada = 0;
            descontoimportaxml = "0";
            outrasdespesasimportaxml = "0";
            produtoconsumo = "N";
            lblProdutoConsumo.Visible = false;
            Text = "Entrada de Mercadoria";
            atualizaTotais();
        }
    }
}
