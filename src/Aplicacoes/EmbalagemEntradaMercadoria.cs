/*
 * Asks how one goods-entry item's invoice quantity converts to stock and reports one of three
 * outcomes to the caller. The outcome is a packaging size stored in
 * parametros.quantidadeembalagementrada, a link of the supplier's code to another product, or
 * cancellation. The caller reads the public flags after the dialog closes; when both are false,
 * the packaging value was confirmed. The close box is hidden, so the three buttons are the way
 * out.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Principal.Aplicacoes
{
    /// <summary>
    /// Goods entry, item found by its barcode: how many stock units one invoice unit holds
    /// (parametros.quantidadeembalagementrada), or the supplier's code linked to another product.
    /// </summary>
    public class EmbalagemEntradaMercadoria : Form
    {
        /// <summary>
        /// Set only by Cancelar.
        /// </summary>
        public bool cancelou;
        /// <summary>
        /// Set only when vinculaFornecedor reports success.
        /// </summary>
        public bool vinculouOutroProduto;
        private readonly string codFornecedor, nomeFornecedor, codProdutoFornecedor;
        private NumericUpDown nudEmbalagem;
        private TextBox txbOutroProduto;
        private Button btnConfirmar, btnVincular, btnCancelar;

        public EmbalagemEntradaMercadoria(string codProduto, string descricao, string codFornecedor, string nomeFornecedor, string codProdutoFornecedor, decimal quantidadeNota)
        {
            this.codFornecedor = codFornecedor;
            this.nomeFornecedor = nomeFornecedor;
            this.codProdutoFornecedor = codProdutoFornecedor;
            Text = "Embalagem da Entrada";
            ClientSize = new Size(460, 190);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ControlBox = false;
            Controls.Add(new Label { Text = "Produto " + codProduto + " - " + descricao + " (código " + codProdutoFornecedor + " do fornecedor, " + quantidadeNota.ToString("N3") + " na nota)", Location = new Point(12, 12), Size = new Size(436, 32) });
            Controls.Add(new Label { Text = "Unidades por embalagem", Location = new Point(12, 52), AutoSize = true });
            // Three decimals allow fractional packs, e.g. 0.5. Zero is accepted by the control but
            // refused by Confirmar.
            nudEmbalagem = new NumericUpDown { Location = new Point(12, 70), Width = 100, DecimalPlaces = 3, Minimum = 0, Maximum = 100000, Value = 1 };
            Controls.Add(new Label { Text = "Ou vincular ao produto", Location = new Point(200, 52), AutoSize = true });
            txbOutroProduto = new TextBox { Location = new Point(200, 70), Width = 100 };
            btnConfirmar = new Button { Text = "Confirmar", Location = new Point(12, 140), Size = new Size(100, 30) };
            btnVincular = new Button { Text = "Vincular", Location = new Point(200, 140), Size = new Size(100, 30) };
            btnCancelar = new Button { Text = "Cancelar", Location = new Point(348, 140), Size = new Size(100, 30) };
            btnConfirmar.Click += btnConfirmar_Click;
            btnVincular.Click += btnVincular_Click;
            // Cancelling writes nothing to parametros.
            btnCancelar.Click += (s, e) => { cancelou = true; Close(); };
            Controls.AddRange(new Control[] { nudEmbalagem, txbOutroProduto, btnConfirmar, btnVincular, btnCancelar });
            AcceptButton = btnConfirmar;
        }

        private void btnConfirmar_Click(object sender, EventArgs e)
        {
            // Since the control's minimum is 0, zero is the only value it allows that is refused
            // here.
            if (nudEmbalagem.Value <= 0)
            {
                MessageBox.Show("Informe a quantidade da embalagem!", "Embalagem", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // This class writes the shared value only here and never clears it.
            parametros.quantidadeembalagementrada = nudEmbalagem.Value;
            Close();
        }

        /// <summary>Links the supplier's code to the product typed, with this packaging.</summary>
        private void btnVincular_Click(object sender, EventArgs e)
        {
            // The current packaging value goes with the link. When vinculaFornecedor returns
            // false, the dialog stays open so the code or packaging can be changed.
            if (!VincularCadastrarProdutoEntradaMercadoria.vinculaFornecedor(txbOutroProduto.Text, nudEmbalagem.Value, codProdutoFornecedor, codFornecedor, nomeFornecedor))
                return;
            vinculouOutroProduto = true;
            Close();
        }
    }
}
