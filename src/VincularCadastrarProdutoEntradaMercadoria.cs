/*
 * Shows a fixed dialog for one invoice item that matched no product, and records how the user
 * resolved it. Each button handler writes its result into the public flags and properties, or into
 * shared parametros fields, then closes the form; the caller inspects them after the form closes.
 * Linking writes to the database at once through the static vinculaFornecedor. Register, kit and
 * skip only hand data back for the caller to act on. Kit rows typed in the grid are parsed and
 * priced by RatearValorKit, which splits the item total so the cents add up exactly.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Principal
{
    /// <summary>
    /// Goods entry, invoice item with no product: link it to an existing product, register a new
    /// one, mark it as own consumption, split it into a kit of products, skip it for now, or
    /// cancel the entry. The caller reads the outcome from the public fields.
    /// </summary>
    public class VincularCadastrarProdutoEntradaMercadoria : Form
    {
        /// <summary>
        /// Each closing button sets at most one of these. Linking and own consumption report
        /// through parametros instead. Closing by the title bar leaves all four false.
        /// </summary>
        public bool pulou, cancelou, desmembrouKit, cadastrar;
        /// <summary>
        /// Set only on the register path, from the packaging field.
        /// </summary>
        public decimal QuantidadeEmbalagemDecimal { get; private set; }
        /// <summary>
        /// Starts empty and is replaced only when a kit split succeeds.
        /// </summary>
        public IList<ItemKitEntrada> ItensKit { get; private set; } = new List<ItemKitEntrada>();

        /// <summary>One product of a kit and its share of the invoice item.</summary>
        public class ItemKitEntrada
        {
            public int CodigoProduto { get; set; }
            public string Descricao { get; set; }
            public decimal CustoTotal { get; set; }
            /// <summary>
            /// On a scale of 100, so 25 means a quarter of the item total. Nothing here checks that
            /// the rows add up to 100.
            /// </summary>
            public decimal PercentualCusto { get; set; }
            public decimal QuantidadeEntrada { get; set; }
            public string Lote { get; set; }
            /// <summary>dd/MM/yyyy.</summary>
            public string DataValidade { get; set; }
        }

        private readonly string codProdutoNota, codFornecedor, nomeFornecedor;
        /// <summary>
        /// The amount that RatearValorKit divides among the kit products. The other paths only show
        /// it in the header.
        /// </summary>
        private readonly decimal totalItem;
        private TextBox txbCodigoProduto;
        private NumericUpDown nudEmbalagem;
        private DataGridView dgvKit;
        private Button btnVincular, btnCadastrar, btnConsumo, btnDesmembrar, btnPular, btnCancelar;
        /// <summary>
        /// Lookup object for the kit rows' product descriptions. vinculaFornecedor, being static,
        /// creates its own.
        /// </summary>
        BuscaCampoTabela campo = new BuscaCampoTabela();

        public VincularCadastrarProdutoEntradaMercadoria(string codProdutoNota, string nomeProdutoNota, string codigoBarra, string ncm, string unidade, decimal custoUnitario,
            string quantidadeNota, string codFornecedor, string nomeFornecedor, decimal quantidadeNotaDecimal, string cfop, bool permitirPular, decimal totalItem)
        {
            this.codProdutoNota = codProdutoNota;
            this.codFornecedor = codFornecedor;
            this.nomeFornecedor = nomeFornecedor;
            this.totalItem = totalItem;
            Text = "Produto não encontrado - " + nomeFornecedor;
            ClientSize = new Size(640, 420);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            // N3 and C2 use the current culture. Under pt-BR, 12.5 shows as "12,500" and the
            // amounts carry the R$ symbol.
            Controls.Add(new Label
            {
                Text = "Item " + codProdutoNota + " - " + nomeProdutoNota + Environment.NewLine + "EAN " + codigoBarra + "   NCM " + ncm + "   CFOP " + cfop + "   " +
                    quantidadeNotaDecimal.ToString("N3") + " " + unidade + " a " + custoUnitario.ToString("C2") + "   total " + totalItem.ToString("C2"),
                Location = new Point(12, 10), Size = new Size(616, 36)
            });
            Controls.Add(new Label { Text = "Código do produto", Location = new Point(12, 56), AutoSize = true });
            txbCodigoProduto = new TextBox { Location = new Point(12, 74), Width = 100 };
            Controls.Add(new Label { Text = "Unidades por embalagem", Location = new Point(130, 56), AutoSize = true });
            // Value starts at 1, and Minimum stays at the control's default of 0. Zero can
            // therefore be entered, and both Vincular and Cadastrar reject it.
            nudEmbalagem = new NumericUpDown { Location = new Point(130, 74), Width = 100, DecimalPlaces = 3, Maximum = 100000, Value = 1 };
            btnVincular = new Button { Text = "Vincular", Location = new Point(12, 106), Size = new Size(110, 28) };
            btnCadastrar = new Button { Text = "Cadastrar novo", Location = new Point(130, 106), Size = new Size(110, 28) };
            btnConsumo = new Button { Text = "Uso e consumo", Location = new Point(248, 106), Size = new Size(110, 28) };
            Controls.Add(new Label { Text = "Kit: um produto por linha com a quantidade e o percentual do custo (lote e validade dd/mm/aaaa opcionais)", Location = new Point(12, 146), AutoSize = true });
            // AllowUserToAddRows keeps an empty new row at the bottom, which btnDesmembrar_Click
            // skips through IsNewRow.
            dgvKit = new DataGridView { Location = new Point(12, 164), Size = new Size(616, 170), AllowUserToAddRows = true, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            dgvKit.Columns.Add("Codigo", "Código");
            dgvKit.Columns.Add("Quantidade", "Quantidade");
            dgvKit.Columns.Add("Percentual", "% do custo");
            dgvKit.Columns.Add("Lote", "Lote");
            dgvKit.Columns.Add("Validade", "Validade");
            btnDesmembrar = new Button { Text = "Desmembrar kit", Location = new Point(12, 342), Size = new Size(110, 28) };
            // When permitirPular is false the button stays disabled, and pulou can never become
            // true.
            btnPular = new Button { Text = "Pular", Location = new Point(402, 380), Size = new Size(110, 28), Enabled = permitirPular };
            btnCancelar = new Button { Text = "Cancelar entrada", Location = new Point(518, 380), Size = new Size(110, 28) };
            btnVincular.Click += btnVincular_Click;
            btnCadastrar.Click += btnCadastrar_Click;
            // Own consumption is reported through the shared parametros flag, not a field of this
            // form.
            btnConsumo.Click += (s, e) => { parametros.produtoconsumo = true; Close(); };
            btnDesmembrar.Click += btnDesmembrar_Click;
            btnPular.Click += (s, e) => { pulou = true; Close(); };
            btnCancelar.Click += (s, e) => { cancelou = true; Close(); };
            Controls.AddRange(new Control[] { txbCodigoProduto, nudEmbalagem, btnVincular, btnCadastrar, btnConsumo, dgvKit, btnDesmembrar, btnPular, btnCancelar });
        }

        private void btnVincular_Click(object sender, EventArgs e)
        {
            if (!vinculaFornecedor(txbCodigoProduto.Text, nudEmbalagem.Value, codProdutoNota, codFornecedor, nomeFornecedor))
                return;
            // A failed link returns above and keeps the dialog open. Success is reported through
            // parametros.cadastrouproduto.
            parametros.cadastrouproduto = true;
            Close();
        }

        /// <summary>
        /// Links the supplier's product code to the registered product typed, with its packaging
        /// (ProdutoFornecedor); false, after a message, when the product or the packaging is not valid.
        /// </summary>
        internal static bool vinculaFornecedor(string codigoProduto, decimal embalagem, string codProdutoFornecedor, string codFornecedor, string nomeFornecedor)
        {
            // The product counts as registered when the lookup returns a non-empty Descricao. The
            // packaging must be positive. For example, "12a" or a packaging of 0 shows the message
            // and returns false without touching the database.
            if (!int.TryParse(codigoProduto, out int codigo) || new BuscaCampoTabela().buscaCampoTabela("Descricao", "Produto", codigo.ToString()) == "" || embalagem <= 0)
            {
                MessageBox.Show("Informe um produto cadastrado e a quantidade da embalagem!", "Vincular", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            // Each call inserts one row, and no existing link is looked up first. The connection
            // is released in finally even when ExecuteNonQuery throws, but the exception is not
            // caught here.
            Conexao conn = new Conexao();
            try
            {
                SqlCommand comando = new SqlCommand("INSERT INTO ProdutoFornecedor (CodProduto, CodProdutoFornecedor, CodFornecedor, NomeFornecedor, QuantidadeEmbalagem) " +
                    "VALUES (@CodProduto, @CodProdutoFornecedor, @CodFornecedor, @NomeFornecedor, @QuantidadeEmbalagem)", conn.conectar());
                comando.Parameters.AddWithValue("@CodProduto", codigo);
                comando.Parameters.AddWithValue("@CodProdutoFornecedor", codProdutoFornecedor);
                comando.Parameters.AddWithValue("@CodFornecedor", codFornecedor);
                comando.Parameters.AddWithValue("@NomeFornecedor", nomeFornecedor);
                comando.Parameters.AddWithValue("@QuantidadeEmbalagem", embalagem);
                comando.ExecuteNonQuery();
            }
            finally
            {
                conn.desconectar();
            }
            return true;
        }

        private void btnCadastrar_Click(object sender, EventArgs e)
        {
            if (nudEmbalagem.Value <= 0)
            {
                MessageBox.Show("Informe a quantidade da embalagem!", "Cadastrar", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // Only the packaging is captured here. Registering the product is left to the caller,
            // which reads this value together with cadastrar.
            QuantidadeEmbalagemDecimal = nudEmbalagem.Value;
            cadastrar = true;
            Close();
        }

        /// <summary>
        /// The kit's products with the item's total cost shared by their percentages; the caller
        /// checks the composition.
        /// </summary>
        private void btnDesmembrar_Click(object sender, EventArgs e)
        {
            // Rows go into a local list that is published only after every row parses. A bad row
            // therefore leaves ItensKit and desmembrouKit unchanged and keeps the dialog open.
            List<ItemKitEntrada> itens = new List<ItemKitEntrada>();
            try
            {
                foreach (DataGridViewRow linha in dgvKit.Rows)
                {
                    if (linha.IsNewRow) continue;
                    // A blank code cell becomes an empty string, which int.Parse rejects with the
                    // FormatException caught below. Quantity and percentage use the current
                    // culture, so under pt-BR "2,5" is expected. A blank Lote or Validade cell
                    // becomes an empty string, and the date text is not checked here.
                    int codigo = int.Parse(Convert.ToString(linha.Cells[0].Value));
                    itens.Add(new ItemKitEntrada
                    {
                        CodigoProduto = codigo,
                        Descricao = campo.buscaCampoTabela("Descricao", "Produto", codigo.ToString()),
                        QuantidadeEntrada = decimal.Parse(Convert.ToString(linha.Cells[1].Value)),
                        PercentualCusto = decimal.Parse(Convert.ToString(linha.Cells[2].Value)),
                        Lote = Convert.ToString(linha.Cells[3].Value),
                        DataValidade = Convert.ToString(linha.Cells[4].Value)
                    });
                }
            }
            catch (FormatException)
            {
                MessageBox.Show("Informe código, quantidade e percentual de cada produto do kit!", "Kit", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // Two decimal places, as in cents. For example, a total of 150.00 with 40 and 60 gives
            // 60.00 and 90.00.
            decimal[] custos = RatearValorKit(totalItem, itens.ConvertAll(i => i.PercentualCusto), 2);
            for (int i = 0; i < itens.Count; i++)
                itens[i].CustoTotal = custos[i];
            ItensKit = itens;
            desmembrouKit = true;
            Close();
        }

        /// <summary>
        /// Splits valor by the percentages, each part rounded to casas decimals; the last part
        /// takes the rounding difference, so the parts add up to valor rounded to casas.
        /// </summary>
        public static decimal[] RatearValorKit(decimal valor, IList<decimal> percentuais, int casas)
        {
            decimal[] partes = new decimal[percentuais.Count];
            decimal soma = 0;
            // Every part except the last is rounded half away from zero. For example, 10 at 33.33%
            // gives 3.333, which rounds to 3.33.
            for (int i = 0; i < partes.Length - 1; i++)
            {
                partes[i] = decimal.Round(valor * percentuais[i] / 100, casas, MidpointRounding.AwayFromZero);
                soma += partes[i];
            }
            // An empty list returns an empty array, and this guard keeps the index from reaching
            // -1. The last part ignores its own percentage. With 10 split 33.33/33.33/33.34 it is
            // 10.00 - 6.66 = 3.34. With 50 and 30 it is 10.00 - 5.00 = 5.00, not 3.00. With a
            // single percentage it is the whole value rounded.
            if (partes.Length > 0)
                partes[partes.Length - 1] = decimal.Round(valor, casas, MidpointRounding.AwayFromZero) - soma;
            return partes;
        }
    }
}
