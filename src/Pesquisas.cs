/*
 * Search dialog behind the lookup screens. PesquisaBase reruns a parameterized LIKE query on every
 * keystroke and shows the result in a grid. Selecionar passes the current row's first two columns
 * to Escolher, which writes them to parametros, and the dialog closes with DialogResult.OK. Each
 * subclass supplies only its title, query and starting text; PesquisaPlanoContas also overrides
 * Escolher because its code is not numeric.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace Principal
{
    /// <summary>
    /// Search dialog shared by the lookups: the rows (code, description) whose description contains
    /// the typed text; Selecionar (Enter in the text, or a double-click) returns the current row
    /// through parametros.
    /// </summary>
    public class PesquisaBase : Form
    {
        private readonly string consulta;
        private TextBox txbPesquisa;
        private DataGridView dgvResultado;
        private Button btnSelecionar;
        Conexao conn = new Conexao();

        /// <param name="consulta">SELECT of two columns (code, description) filtered by LIKE @Pesquisa.</param>
        public PesquisaBase(string titulo, string consulta, string pesquisaInicial)
        {
            this.consulta = consulta;
            Text = titulo;
            ClientSize = new Size(520, 360);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            txbPesquisa = new TextBox { Dock = DockStyle.Top, Text = pesquisaInicial ?? "" };
            txbPesquisa.TextChanged += (s, e) => Pesquisar();
            dgvResultado = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            // A double-click goes through the button, so both paths share one handler.
            dgvResultado.CellDoubleClick += (s, e) => btnSelecionar.PerformClick();
            btnSelecionar = new Button { Text = "Selecionar", Dock = DockStyle.Bottom, Height = 30 };
            btnSelecionar.Click += btnSelecionar_Click;
            // The grid is added before the Top and Bottom docked controls, so docking lays it out
            // last and it fills only the space they leave.
            Controls.Add(dgvResultado);
            Controls.Add(txbPesquisa);
            Controls.Add(btnSelecionar);
            AcceptButton = btnSelecionar;
            ActiveControl = txbPesquisa;
            // The first query runs on Load with the starting text; an empty text gives "%%", which
            // lists every row.
            Load += (s, e) => Pesquisar();
        }

        void Pesquisar()
        {
            try
            {
                // A new adapter and table are built on each call, and the grid's DataSource is
                // replaced, so the previous selection is lost.
                SqlDataAdapter adaptador = new SqlDataAdapter(consulta, conn.conectar());
                // The surrounding % makes this a contains search; a % or _ typed by the user also
                // acts as a LIKE wildcard.
                adaptador.SelectCommand.Parameters.AddWithValue("@Pesquisa", "%" + txbPesquisa.Text + "%");
                DataTable tabela = new DataTable();
                adaptador.Fill(tabela);
                dgvResultado.DataSource = tabela;
            }
            catch (SqlException ex)
            {
                // Only SqlException is shown; the grid keeps its last result.
                MessageBox.Show(ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                conn.desconectar();
            }
        }

        private void btnSelecionar_Click(object sender, EventArgs e)
        {
            // With no current row, as with an empty result, the dialog stays open.
            if (dgvResultado.CurrentRow == null)
                return;
            Escolher(dgvResultado.CurrentRow.Cells[0].Value.ToString(), dgvResultado.CurrentRow.Cells[1].Value.ToString());
            DialogResult = DialogResult.OK;
        }

        /// <summary>Hands the chosen row back: parametros.codigo and parametros.pesquisa.</summary>
        protected virtual void Escolher(string codigo, string descricao)
        {
            // Convert.ToInt32 turns "42" into 42 and throws on a non-numeric code, so lookups with
            // text codes override this method, as PesquisaPlanoContas does.
            parametros.codigo = Convert.ToInt32(codigo);
            parametros.pesquisa = descricao;
        }
    }

    public class BuscaPIX : PesquisaBase
    {
        /// <summary>
        /// Starts with an empty search instead of parametros.pesquisa and lists only clients of
        /// type PIX.
        /// </summary>
        public BuscaPIX() : base("Busca PIX", "SELECT Codigo, Nome FROM Cliente WHERE TipoCliente = 'PIX' AND Nome LIKE @Pesquisa ORDER BY Nome", "") { }
    }

    public class PesquisaContaBancaria : PesquisaBase
    {
        /// <summary>
        /// isnull counts a null Inativo as active, unlike PesquisaFornecedor, where only 'N'
        /// passes.
        /// </summary>
        public PesquisaContaBancaria() : base("Pesquisa Conta Bancária", "SELECT Codigo, Descricao FROM ContaBancaria WHERE Descricao LIKE @Pesquisa AND isnull(Inativo,'N') = 'N' ORDER BY Descricao", parametros.pesquisa) { }
    }

    public class PesquisaFornecedor : PesquisaBase
    {
        public PesquisaFornecedor() : base("Pesquisa Fornecedor", "SELECT Codigo, Nome FROM Fornecedor WHERE Inativo = 'N' AND Nome LIKE @Pesquisa ORDER BY Nome", parametros.pesquisa) { }
    }

    public class PesquisaCentroCusto : PesquisaBase
    {
        public PesquisaCentroCusto() : base("Pesquisa Centro de Custo", "SELECT Codigo, Descricao FROM CentroCusto WHERE Descricao LIKE @Pesquisa ORDER BY Descricao", parametros.pesquisa) { }
    }

    /// <summary>Only analytic plans (SUBSTRING(Codigo, 9, 3) &lt;&gt; 0); the code is text.</summary>
    public class PesquisaPlanoContas : PesquisaBase
    {
        public PesquisaPlanoContas() : base("Pesquisa Plano de Contas", "SELECT Codigo, Descricao FROM PlanoContas WHERE SUBSTRING(Codigo, 9, 3) <> 0 AND Descricao LIKE @Pesquisa ORDER BY Codigo", parametros.pesquisa) { }

        protected override void Escolher(string codigo, string descricao)
        {
            // Stores the code as text in codigoplanocontas and leaves parametros.codigo unchanged.
            parametros.codigoplanocontas = codigo;
            parametros.pesquisa = descricao;
        }
    }
}
