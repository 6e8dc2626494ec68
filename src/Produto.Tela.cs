/*
 * Loads a product by its code into the form, reads this company's settings, and holds the write
 * helpers for prices, surcharge rows and supplier links. Produto_Load gives the shared command its
 * connection and reads the flags; leaving the code box calls buscaProduto, which fills every
 * control, keeps snapshots of the loaded values and locks the code box, while limpatela undoes all
 * of that. Every database helper shares one SqlCommand and one Conexao, clearing parameters before
 * each query and disconnecting in a finally block, so no query may run before Produto_Load has set
 * the command's connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Principal.Classes;

namespace Principal
{
    /// <summary>
    /// Product registration: loading a product by its code, the session flags the save reads, and
    /// the helpers it calls. The save itself is in Produto.cs.
    /// </summary>
    public partial class Produto : Form
    {
        /// <summary>
        /// One connection wrapper and one command serve every query in the form, so each helper
        /// must reset the command text and parameters before it runs.
        /// </summary>
        Conexao conn = new Conexao();
        SqlCommand comando = new SqlCommand();
        BuscaCampoTabela campo = new BuscaCampoTabela();
        BuscaProduto buscaProd = new BuscaProduto();
        EditaImagem edit = new EditaImagem();
        DocumentosEletronicos documento = new DocumentosEletronicos();

        /// <summary>
        /// These stay null until Produto_Load fills them with the parameter lookups for
        /// codigoempresa.
        /// </summary>
        string obrigaDadosFiscais, emiteFiscal, atualizaprecosoutrasempresas;
        string pdPermiteDuplicarDescricao, pdAlteraCodigoBalancaManual, pdAgendamentoEtiqueta, pdMostrarCodigoProdutoCadastro;
        /// <summary>Values of the loaded product; the save compares the form with them.</summary>
        string precopromocao = "", datainiciopromocao = "", datafimpromocao = "", ncmAtual = "", codTributacaoAtual = "", cstPisCofinsAtual = "";
        /// <summary>Supplier links of the loaded product, which the update deletes and rebuilds.</summary>
        DataTable fornecedores = new DataTable();
        /// <summary>
        /// Set only by buscaCodProduto; buscaProduto leaves it untouched, so it keeps whatever
        /// value the last call gave it.
        /// </summary>
        int codigoproduto;
        /// <summary>
        /// Starts as the session company; the pre-fill constructor replaces it before the form
        /// loads, so the parameters and price joins use that company instead.
        /// </summary>
        int codigoempresa = parametros.CodEmpresa;
        /// <summary>Opened from goods entry: the form closes after the save.</summary>
        bool entradaMercadoria;

        public Produto()
        {
            // Builds every control, which the pre-fill constructor needs because its body writes
            // into the boxes after this runs.
            InitializeComponent();
        }

        /// <summary>A new product pre-filled with an invoice item's data, for the given company.</summary>
        public Produto(string ean, string descricao, string ncm, string unidade, decimal custo, string cfop, int codEmp, bool entradaMercadoria) : this()
        {
            // Runs after the field initializers and this(), and before Produto_Load, so the
            // settings read on load belong to codEmp.
            codigoempresa = codEmp;
            this.entradaMercadoria = entradaMercadoria;
            txbEAN.Text = ean;
            txbDescricao.Text = descricao;
            txbNCM.Text = ncm;
            txbUnidade.Text = unidade;
            // N2 formats with the current culture and group separators, so 1234.5 shows as
            // 1,234.50 under an invariant-style culture.
            txbPrecoCusto.Text = custo.ToString("N2");
        }

        private void Produto_Load(object sender, EventArgs e)
        {
            // The connection returned here is kept by the command for every later query; it is
            // closed at once and each helper reopens it.
            comando.Connection = conn.conectar();
            conn.desconectar();
            BuscaParametroDinamico parametro = new BuscaParametroDinamico();
            // Every lookup passes the parameter name, the company, a group, a description and "N"
            // as its last argument.
            obrigaDadosFiscais = parametro.buscaParametroDinamico("ObrigaDadosFiscais", codigoempresa, "PRODUTO", "Exige NCM, tributação e unidade quando emite fiscal", "N");
            emiteFiscal = parametro.buscaParametroDinamico("EmiteFiscal", codigoempresa, "FISCAL", "A empresa emite documentos fiscais", "N");
            atualizaprecosoutrasempresas = parametro.buscaParametroDinamico("AtualizaPrecosOutrasEmpresas", codigoempresa, "PRODUTO", "Preços gravados em todas as empresas", "N");
            pdPermiteDuplicarDescricao = parametro.buscaParametroDinamico("PermiteDuplicarDescricao", codigoempresa, "PRODUTO", "Permite produtos com a mesma descrição", "N");
            pdAlteraCodigoBalancaManual = parametro.buscaParametroDinamico("AlteraCodigoBalancaManual", codigoempresa, "PRODUTO", "Código de balança informado manualmente", "N");
            pdAgendamentoEtiqueta = parametro.buscaParametroDinamico("AgendamentoEtiqueta", codigoempresa, "PRODUTO", "Agenda etiquetas ao gravar o produto", "N");
            pdMostrarCodigoProdutoCadastro = parametro.buscaParametroDinamico("MostrarCodigoProdutoCadastro", codigoempresa, "PRODUTO", "Mostra o código do produto incluído", "N");
        }

        private void txbCodigo_Leave(object sender, EventArgs e)
        {
            // A blank code skips the lookup, so tabbing past an empty code on a new product keeps
            // what was typed.
            if (txbCodigo.Text != "")
                buscaProduto();
        }

        private void txbCodSecao_Leave(object sender, EventArgs e)
        {
            // The lookup runs even for an empty code, and whatever it returns replaces the section
            // name.
            txbSecao.Text = campo.buscaCampoTabela("Descricao", "Secao", txbCodSecao.Text);
        }

        private void txbCodTributacao_Leave(object sender, EventArgs e)
        {
            txbNomeTributacao.Text = campo.buscaCampoTabela("Descricao", "TributacaoC", txbCodTributacao.Text);
        }

        private void txbNCM_Leave(object sender, EventArgs e)
        {
            // An empty NCM clears the description without querying.
            txbDescricaoNCM.Text = txbNCM.Text == "" ? "" : campo.buscaDescricaoNCM(txbNCM.Text);
        }

        private void btnAdicionarEAN_Click(object sender, EventArgs e)
        {
            // Each click appends the current EAN as a new row; nothing here checks whether that
            // barcode is already in the grid.
            if (txbEAN.Text != "")
                dgvEAN.Rows.Add(txbEAN.Text);
        }

        /// <summary>Double-click chooses the picture; the right button removes it.</summary>
        private void picImagemProduto_MouseDown(object sender, MouseEventArgs e)
        {
            // The right button clears the picture whatever the click count; MouseDown reports
            // Clicks == 2 on the second press of a double click, which opens the chooser. The file
            // is read into memory whole, so the image does not depend on the file afterwards.
            if (e.Button == MouseButtons.Right)
                picImagemProduto.Image = null;
            else if (e.Clicks == 2)
                using (OpenFileDialog dialogo = new OpenFileDialog { Filter = "Imagens (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp" })
                    if (dialogo.ShowDialog() == DialogResult.OK)
                        picImagemProduto.Image = Image.FromStream(new MemoryStream(File.ReadAllBytes(dialogo.FileName)));
        }

        /// <summary>
        /// Loads the product whose code is in txbCodigo with its prices and stock limits in this
        /// company, barcodes, picture and supplier links; an unknown code clears the form.
        /// </summary>
        void buscaProduto()
        {
            try
            {
                // The shared command still holds parameters from the previous query, which would
                // clash with the names added below.
                comando.Parameters.Clear();
                // The LEFT JOINs keep the product when this company has no price or stock row;
                // those columns then come back DBNull and Valor and Data turn them into empty
                // text. Both joins reuse the single @CodEmp value.
                comando.CommandText = "SELECT p.*, pp.PrecoCusto, pp.PrecoVenda, pp.PrecoVendaPrazo, pp.PrecoPromocao, pp.DataInicioPromocao, pp.DataFimPromocao, " +
                    "pp.DiferencaGelado, pp.CodPromocaoC, pe.EstoqueMinimo, pe.EstoqueMaximo FROM Produto p " +
                    "LEFT JOIN ProdutoPreco pp ON pp.CodProduto = p.Codigo AND pp.CodEmp = @CodEmp " +
                    "LEFT JOIN ProdutoEstoque pe ON pe.CodProduto = p.Codigo AND pe.CodEmp = @CodEmp WHERE p.Codigo = @Codigo";
                comando.Parameters.AddWithValue("@Codigo", txbCodigo.Text);
                comando.Parameters.AddWithValue("@CodEmp", codigoempresa);
                conn.conectar();
                DataTable produto = new DataTable();
                using (SqlDataReader dr = comando.ExecuteReader())
                    produto.Load(dr);
                // With no row, limpatela also blanks the code box and focuses it, so the user
                // retypes the code.
                if (produto.Rows.Count == 0)
                {
                    limpatela();
                    MessageBox.Show("Produto não encontrado!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                DataRow p = produto.Rows[0];
                // The code is saved first because limpatela blanks every text box, txbCodigo
                // included; clearing before filling also empties the barcode grid and supplier
                // table, so a second load does not append to the first product's rows.
                string codigo = txbCodigo.Text;
                limpatela();
                txbCodigo.Text = codigo;
                txbDescricao.Text = p["Descricao"].ToString();
                txbCodSecao.Text = p["CodSecao"].ToString();
                txbSecao.Text = p["NomeSecao"].ToString();
                txbUnidade.Text = p["Unidade"].ToString();
                txbNCM.Text = p["NCM"].ToString();
                txbDescricaoNCM.Text = p["DescricaoNCM"].ToString();
                txbCEST.Text = p["CEST"].ToString();
                txbCodTributacao.Text = p["CodTributacao"].ToString();
                txbNomeTributacao.Text = p["NomeTributacao"].ToString();
                cmbCSTPISCOFINS.Text = p["CSTPisCofins"].ToString();
                // Picks the item whose text begins with the stored type, e.g. a stored 4 selects
                // "4 - Produto acabado"; the loop does not stop, so the last matching item wins.
                foreach (string item in cmbTipoProduto.Items)
                    if (item.StartsWith(p["TipoProduto"].ToString()))
                        cmbTipoProduto.Text = item;
                // Only "N" marks the product inactive; any other value, including null, leaves the
                // box unchecked.
                chkInativo.Checked = p["Ativo"].ToString() == "N";
                chkProdutoBalanca.Checked = p["ProdutoBal"].ToString() == "S";
                // A TipoBalanca other than P or U leaves both radio buttons unchecked, as
                // limpatela left them.
                radioPeso.Checked = p["TipoBalanca"].ToString() == "P";
                radioUnidade.Checked = p["TipoBalanca"].ToString() == "U";
                txbCodigoBal.Text = p["CodigoBalanca"].ToString();
                txbDescricaoBalanca.Text = p["DescricaoBalanca"].ToString();
                txbDiasValidade.Text = p["ValidadeBalanca"].ToString();
                chkPermiteDecimal.Checked = p["PermiteDecimal"].ToString() == "S";
                chkBotaoConsumer.Checked = p["BotaoConsumer"].ToString() == "S";
                txbDescricaoConsumer.Text = p["DescricaoConsumer"].ToString();
                chkUsoContinuo.Checked = p["UtilizaUsoContinuo"].ToString() == "S";
                txbDiasUsoContinuo.Text = p["DiasUsoContinuo"].ToString();
                chkEnviaForcaVendas.Checked = p["EnviaForcaVendas"].ToString() == "S";
                chkImprimirFicha.Checked = p["ImprimirFicha"].ToString() == "S";
                txbDescricaoResumida.Text = p["DescricaoResumida"].ToString();
                txbDescricaoCompleta.Text = p["DescricaoCompleta"].ToString();
                txbCodFabricante.Text = p["CodFabricante"].ToString();
                txbCodFamilia.Text = p["CodFamilia"].ToString();
                txbCodPontoImpressao.Text = p["CodPontoImpressao"].ToString();
                txbCodVasilhame.Text = p["CodVasilhame"].ToString();
                txbQuantidadeEmbalagem.Text = Valor(p["QuantidadeEmbalagem"]);
                txbCodProdutoANP.Text = p["CodProdutoANP"].ToString();
                txbDescricaoProdutoANP.Text = p["DescricaoProdutoANP"].ToString();
                txbCorredor.Text = p["Corredor"].ToString();
                txbPrateleira.Text = p["Prateleira"].ToString();
                txbCodCSTIBSCBS.Text = p["CodCSTIBSCBC"].ToString();
                txbCodClassTrib.Text = p["CodClassificacaoTributaria"].ToString();
                txbMarca.Text = p["Marca"].ToString();
                txbModelo.Text = p["Modelo"].ToString();
                txbAno.Text = p["Ano"].ToString();
                txbChassi.Text = p["Chassi"].ToString();
                txbMotor.Text = p["Motor"].ToString();
                txbFrota.Text = p["Frota"].ToString();
                txbVersao.Text = p["Versao"].ToString();
                txbCor.Text = p["Cor"].ToString();
                txbPrecoCusto.Text = Valor(p["PrecoCusto"]);
                txbPrecoVenda.Text = Valor(p["PrecoVenda"]);
                txbPrecoPrazo.Text = Valor(p["PrecoVendaPrazo"]);
                txbPrecoPromocao.Text = Valor(p["PrecoPromocao"]);
                txbDataInicialPromocao.Text = Data(p["DataInicioPromocao"]);
                txbDataFinalPromocao.Text = Data(p["DataFimPromocao"]);
                txbPrecoDiferenciaGelado.Text = Valor(p["DiferencaGelado"]);
                txbCodPromocao.Text = p["CodPromocaoC"].ToString();
                txbEstoqueMinimo.Text = Valor(p["EstoqueMinimo"]);
                txbEstoqueMaximo.Text = Valor(p["EstoqueMaximo"]);
                // Only a non-null byte array loads a picture; DBNull leaves the image empty from
                // limpatela.
                if (p["Imagem"] is byte[] imagem)
                    picImagemProduto.Image = Image.FromStream(new MemoryStream(imagem));

                // The connection opened for the first query is still open; only @Codigo is needed
                // for the barcode and supplier queries.
                comando.Parameters.Clear();
                comando.Parameters.AddWithValue("@Codigo", txbCodigo.Text);
                comando.CommandText = "SELECT EAN FROM EAN WHERE CodProduto = @Codigo";
                using (SqlDataReader dr = comando.ExecuteReader())
                    while (dr.Read())
                        dgvEAN.Rows.Add(dr["EAN"].ToString());
                // The grid disallows user-added rows, so row 0 is a real barcode row with a string
                // value.
                if (dgvEAN.Rows.Count > 0)
                    txbEAN.Text = dgvEAN.Rows[0].Cells[0].Value.ToString();
                // Parameters are not cleared here, so @Codigo from the barcode query is reused;
                // fornecedores was replaced by limpatela, so Load fills an empty table.
                comando.CommandText = "SELECT CodFornecedor, NomeFornecedor, CodProdutoFornecedor, QuantidadeEmbalagem FROM ProdutoFornecedor WHERE CodProduto = @Codigo";
                using (SqlDataReader dr = comando.ExecuteReader())
                    fornecedores.Load(dr);

                // Snapshots are taken after the boxes are filled, so they hold the same formatted
                // text the user sees and the save can compare like with like.
                precopromocao = txbPrecoPromocao.Text;
                datainiciopromocao = txbDataInicialPromocao.Text;
                datafimpromocao = txbDataFinalPromocao.Text;
                ncmAtual = txbNCM.Text;
                codTributacaoAtual = txbCodTributacao.Text;
                cstPisCofinsAtual = cmbCSTPISCOFINS.Text;
                // The code box stays locked while this product is shown; limpatela unlocks it.
                txbCodigo.Enabled = false;
            }
            catch (Exception ex)
            {
                // Any failure clears the form and shows the message; the finally still closes the
                // connection, including after the early return for an unknown code.
                limpatela();
                MessageBox.Show(ex.Message);
            }
            finally
            {
                conn.desconectar();
            }
        }

        /// <summary>
        /// DBNull gives empty text, anything else goes through decimal with two places, e.g. 3.5
        /// shows as 3.50 under an invariant-style culture.
        /// </summary>
        static string Valor(object valor) => valor is DBNull ? "" : Convert.ToDecimal(valor).ToString("N2");

        /// <summary>Promotion dates: 1900-01-01 means none.</summary>
        static string Data(object valor) => valor is DBNull || Convert.ToDateTime(valor).Year == 1900 ? "" : Convert.ToDateTime(valor).ToString("dd/MM/yyyy");

        /// <summary>Sets codigoproduto to the product just inserted (the highest code).</summary>
        void buscaCodProduto()
        {
            try
            {
                comando.Parameters.Clear();
                // isnull turns the empty table's NULL maximum into 0.
                comando.CommandText = "SELECT isnull(max(Codigo),0) FROM Produto";
                conn.conectar();
                codigoproduto = Convert.ToInt32(comando.ExecuteScalar());
            }
            finally
            {
                conn.desconectar();
            }
        }

        /// <summary>How many companies there are; they are numbered 1 to this count.</summary>
        int buscaQuantidadeEmpresa()
        {
            try
            {
                comando.Parameters.Clear();
                // Unlike buscaCodProduto, this returns the count directly rather than storing it
                // in a field.
                comando.CommandText = "SELECT COUNT(*) FROM Empresa";
                conn.conectar();
                return Convert.ToInt32(comando.ExecuteScalar());
            }
            finally
            {
                conn.desconectar();
            }
        }

        /// <summary>
        /// Writes the prices of one company. Prices come as dot-decimal text ("" is zero) and the
        /// promotion dates as yyyy-MM-dd ("" is none, kept as 1900-01-01).
        /// </summary>
        void atualizaPreco(string precoCusto, string precoVista, string precoPrazo, string precoPromocao, string dataIniPromo, string dataFimPromo, string diferencaGelado, string codPromocao, int codProduto, int codEmp)
        {
            try
            {
                comando.Parameters.Clear();
                comando.CommandText = "UPDATE ProdutoPreco SET PrecoCusto = @PrecoCusto, PrecoVenda = @PrecoVenda, PrecoVendaPrazo = @PrecoVendaPrazo, PrecoPromocao = @PrecoPromocao, " +
                    "DataInicioPromocao = @DataInicioPromocao, DataFimPromocao = @DataFimPromocao, DiferencaGelado = @DiferencaGelado, CodPromocaoC = @CodPromocaoC " +
                    "WHERE CodProduto = @CodProduto AND CodEmp = @CodEmp";
                // Each price goes through Decimal, so "1234.56" becomes 1234.56 and "" becomes 0.
                comando.Parameters.AddWithValue("@PrecoCusto", Decimal(precoCusto));
                comando.Parameters.AddWithValue("@PrecoVenda", Decimal(precoVista));
                comando.Parameters.AddWithValue("@PrecoVendaPrazo", Decimal(precoPrazo));
                comando.Parameters.AddWithValue("@PrecoPromocao", Decimal(precoPromocao));
                // The date type is given explicitly; text in any other layout than yyyy-MM-dd
                // makes ParseExact throw FormatException, which leaves the method after the
                // finally closes the connection.
                comando.Parameters.Add("@DataInicioPromocao", SqlDbType.Date).Value = dataIniPromo == "" ? new DateTime(1900, 1, 1) : DateTime.ParseExact(dataIniPromo, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                comando.Parameters.Add("@DataFimPromocao", SqlDbType.Date).Value = dataFimPromo == "" ? new DateTime(1900, 1, 1) : DateTime.ParseExact(dataFimPromo, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                comando.Parameters.AddWithValue("@DiferencaGelado", Decimal(diferencaGelado));
                // The promotion code is also parsed as a decimal, so an empty code is written as
                // 0.
                comando.Parameters.AddWithValue("@CodPromocaoC", Decimal(codPromocao));
                // Unlike the other helpers, the product code arrives here as an int.
                comando.Parameters.AddWithValue("@CodProduto", codProduto);
                comando.Parameters.AddWithValue("@CodEmp", codEmp);
                conn.conectar();
                // The affected-row count is not read, so when this product and company have no
                // ProdutoPreco row the update changes nothing and reports nothing.
                comando.ExecuteNonQuery();
            }
            finally
            {
                conn.desconectar();
            }
        }

        /// <summary>
        /// Invariant culture means the dot is the decimal separator whatever the machine's culture.
        /// </summary>
        static decimal Decimal(string valor) => valor == "" ? 0 : decimal.Parse(valor, CultureInfo.InvariantCulture);

        /// <summary>
        /// The product's surcharge/discount row of the company (ProdutoAcrescimoDesconto), created
        /// with zero percentages when the product has none yet.
        /// </summary>
        void gravaAcrescimoDesconto(string codProduto, int codEmp)
        {
            try
            {
                comando.Parameters.Clear();
                // IF NOT EXISTS makes a repeat call leave the existing row and its percentages
                // unchanged.
                comando.CommandText = "IF NOT EXISTS (SELECT 1 FROM ProdutoAcrescimoDesconto WHERE CodProduto = @CodProduto AND CodEmp = @CodEmp) " +
                    "INSERT INTO ProdutoAcrescimoDesconto (CodProduto, CodEmp, PercentualAcrescimo, PercentualDesconto) VALUES (@CodProduto, @CodEmp, 0, 0)";
                comando.Parameters.AddWithValue("@CodProduto", codProduto);
                comando.Parameters.AddWithValue("@CodEmp", codEmp);
                conn.conectar();
                comando.ExecuteNonQuery();
            }
            finally
            {
                conn.desconectar();
            }
        }

        /// <summary>Writes back the supplier links kept when the product was loaded.</summary>
        void insereProdutoFornecedor(string codProduto)
        {
            try
            {
                // With no supplier links the loop never runs and only the finally's disconnect
                // happens.
                foreach (DataRow f in fornecedores.Rows)
                {
                    // The shared command is reset on every row because each link is its own INSERT
                    // with fresh values.
                    comando.Parameters.Clear();
                    comando.CommandText = "INSERT INTO ProdutoFornecedor (CodProduto, CodFornecedor, NomeFornecedor, CodProdutoFornecedor, QuantidadeEmbalagem) " +
                        "VALUES (@CodProduto, @CodFornecedor, @NomeFornecedor, @CodProdutoFornecedor, @QuantidadeEmbalagem)";
                    comando.Parameters.AddWithValue("@CodProduto", codProduto);
                    // Values are passed straight from the loaded rows, so a DBNull in a column
                    // goes to the database as NULL.
                    comando.Parameters.AddWithValue("@CodFornecedor", f["CodFornecedor"]);
                    comando.Parameters.AddWithValue("@NomeFornecedor", f["NomeFornecedor"]);
                    comando.Parameters.AddWithValue("@CodProdutoFornecedor", f["CodProdutoFornecedor"]);
                    comando.Parameters.AddWithValue("@QuantidadeEmbalagem", f["QuantidadeEmbalagem"]);
                    // The connection is opened again for every row; only the finally closes it.
                    conn.conectar();
                    comando.ExecuteNonQuery();
                }
            }
            finally
            {
                conn.desconectar();
            }
        }

        /// <summary>Back to a new product: every box, the barcodes, picture, snapshots and links.</summary>
        void limpatela()
        {
            // Only direct children of each tab page are visited, which covers every box since all
            // were added straight onto the pages; disabled lookup boxes such as the section name
            // are cleared too.
            foreach (Control pagina in tabProduto.TabPages)
                foreach (Control controle in pagina.Controls)
                {
                    if (controle is TextBox caixa) caixa.Text = "";
                    if (controle is CheckBox marca) marca.Checked = false;
                    if (controle is RadioButton opcao) opcao.Checked = false;
                }
            // Resets the type to its first item and leaves the PIS/COFINS CST with no selection.
            cmbTipoProduto.SelectedIndex = 0;
            cmbCSTPISCOFINS.SelectedIndex = -1;
            dgvEAN.Rows.Clear();
            picImagemProduto.Image = null;
            precopromocao = datainiciopromocao = datafimpromocao = ncmAtual = codTributacaoAtual = cstPisCofinsAtual = "";
            // A new table rather than Clear, so the next load builds its columns from that
            // product's query.
            fornecedores = new DataTable();
            // Unlocks the code box that buscaProduto disabled and puts the cursor there for the
            // next code.
            txbCodigo.Enabled = true;
            txbCodigo.Focus();
        }
    }
}
