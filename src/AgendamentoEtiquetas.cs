/*
 * Records a label-print request for one product. The dialog shows the product line and takes a
 * quantity. On Agendar it inserts one AgendamentoEtiqueta row with that quantity, the user, the
 * server's time and Impresso 'N'. Apart from the quantity, the row's values are the eight strings
 * given to the constructor, stored unchanged. The form closes with DialogResult.OK only after the
 * insert returns.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace Principal
{
    /// <summary>
    /// Schedules shelf labels for the product just saved: how many to print, kept in
    /// AgendamentoEtiqueta until the label printing takes them.
    /// </summary>
    public class AgendamentoEtiquetas : Form
    {
        /// <summary>
        /// Kept exactly as received, so the prices reach the table as the text the caller
        /// formatted, not as numbers.
        /// </summary>
        private readonly string codigo, descricao, descricaoResumida, precoVenda, usuario, unidade, codFabricante, precoPrazo;
        private NumericUpDown nudQuantidade;
        private Button btnAgendar;
        Conexao conn = new Conexao();

        public AgendamentoEtiquetas(string codigo, string descricao, string descricaoResumida, string precoVenda, string usuario, string unidade, string codFabricante, string precoPrazo)
        {
            this.codigo = codigo;
            this.descricao = descricao;
            this.descricaoResumida = descricaoResumida;
            this.precoVenda = precoVenda;
            this.usuario = usuario;
            this.unidade = unidade;
            this.codFabricante = codFabricante;
            this.precoPrazo = precoPrazo;
            Text = "Agendamento de Etiquetas";
            ClientSize = new Size(420, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            Controls.Add(new Label { Text = codigo + " - " + descricao + "   " + unidade + "   R$ " + precoVenda, Location = new Point(12, 15), AutoSize = true });
            Controls.Add(new Label { Text = "Quantidade de etiquetas", Location = new Point(12, 50), AutoSize = true });
            // Limits the count to 1..9999, so the value cast to int at insert is never zero or
            // negative.
            nudQuantidade = new NumericUpDown { Location = new Point(12, 70), Width = 90, Minimum = 1, Maximum = 9999, Value = 1 };
            btnAgendar = new Button { Text = "Agendar", Location = new Point(318, 88), Size = new Size(90, 30) };
            btnAgendar.Click += btnAgendar_Click;
            Controls.AddRange(new Control[] { nudQuantidade, btnAgendar });
            // Enter anywhere in the dialog runs the same scheduling as clicking Agendar.
            AcceptButton = btnAgendar;
        }

        private void btnAgendar_Click(object sender, EventArgs e)
        {
            try
            {
                SqlCommand comando = new SqlCommand("INSERT INTO AgendamentoEtiqueta (CodProduto, Descricao, DescricaoResumida, Unidade, CodFabricante, PrecoVenda, PrecoPrazo, Quantidade, Usuario, DataHora, Impresso) " +
                    "VALUES (@CodProduto, @Descricao, @DescricaoResumida, @Unidade, @CodFabricante, @PrecoVenda, @PrecoPrazo, @Quantidade, @Usuario, GETDATE(), 'N')", conn.conectar());
                comando.Parameters.AddWithValue("@CodProduto", codigo);
                comando.Parameters.AddWithValue("@Descricao", descricao);
                comando.Parameters.AddWithValue("@DescricaoResumida", descricaoResumida);
                comando.Parameters.AddWithValue("@Unidade", unidade);
                comando.Parameters.AddWithValue("@CodFabricante", codFabricante);
                comando.Parameters.AddWithValue("@PrecoVenda", precoVenda);
                comando.Parameters.AddWithValue("@PrecoPrazo", precoPrazo);
                comando.Parameters.AddWithValue("@Quantidade", (int)nudQuantidade.Value);
                comando.Parameters.AddWithValue("@Usuario", usuario);
                // If the insert throws, the finally still closes the connection and the exception
                // leaves the handler. Neither the message nor DialogResult is reached, so the
                // dialog stays open.
                comando.ExecuteNonQuery();
            }
            finally
            {
                conn.desconectar();
            }
            MessageBox.Show("Etiquetas agendadas!", "Etiquetas", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Setting DialogResult closes a dialog shown with ShowDialog and tells the caller the
            // labels were queued.
            DialogResult = DialogResult.OK;
        }
    }
}
