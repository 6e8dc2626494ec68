/*
 * Adds one bank account to ContaBancaria from a description and an inactive flag, then closes with
 * DialogResult.OK. PesquisaContaBancaria later lists only rows whose Inativo is 'N' or null.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace Principal
{
    /// <summary>Registers a bank account (ContaBancaria) for the screens that choose one.</summary>
    public class CadastroContaBancos : Form
    {
        private TextBox txbDescricao;
        private CheckBox chkInativo;
        private Button btnGravar;
        Conexao conn = new Conexao();

        public CadastroContaBancos()
        {
            Text = "Cadastro de Conta Bancária";
            ClientSize = new Size(380, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            Controls.Add(new Label { Text = "Descrição", Location = new Point(12, 15), AutoSize = true });
            // MaxLength keeps typed text at 100 characters at most.
            txbDescricao = new TextBox { Location = new Point(12, 33), Width = 356, MaxLength = 100 };
            chkInativo = new CheckBox { Text = "Inativo", Location = new Point(12, 65), AutoSize = true };
            btnGravar = new Button { Text = "Gravar", Location = new Point(288, 70), Size = new Size(80, 28) };
            btnGravar.Click += btnGravar_Click;
            Controls.AddRange(new Control[] { txbDescricao, chkInativo, btnGravar });
            AcceptButton = btnGravar;
        }

        private void btnGravar_Click(object sender, EventArgs e)
        {
            // Whitespace-only input counts as blank. The stored description is the trimmed text
            // too, so "  Caixa " is saved as "Caixa".
            if (txbDescricao.Text.Trim() == "")
            {
                MessageBox.Show("Descricao Não Pode Ficar em Branco!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            try
            {
                SqlCommand comando = new SqlCommand("INSERT INTO ContaBancaria (Descricao, Inativo) VALUES (@Descricao, @Inativo)", conn.conectar());
                comando.Parameters.AddWithValue("@Descricao", txbDescricao.Text.Trim());
                // The flag is stored as 'S' or 'N', the values that PesquisaContaBancaria's
                // isnull(Inativo,'N') = 'N' filter tests.
                comando.Parameters.AddWithValue("@Inativo", chkInativo.Checked ? "S" : "N");
                // A failing insert leaves through the finally after the connection is closed,
                // skipping the success message and DialogResult.
                comando.ExecuteNonQuery();
            }
            finally
            {
                conn.desconectar();
            }
            MessageBox.Show("Cadastro Realizado com Sucesso!", "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            // Closing the modal dialog with OK is the caller's signal that a row was added.
            DialogResult = DialogResult.OK;
        }
    }
}
