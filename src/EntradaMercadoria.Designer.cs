using System.Drawing;
using System.Windows.Forms;

namespace Principal
{
    partial class EntradaMercadoria
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(1100, 550);
            Controls.Add(new Label { Text = "Código", Location = new Point(10, 8), AutoSize = true });
            txbCodigo = new TextBox { Location = new Point(10, 24), Width = 80 };
            Controls.Add(new Label { Text = "Fornecedor", Location = new Point(100, 8), AutoSize = true });
            txbCodFornecedor = new TextBox { Location = new Point(100, 24), Width = 60, Enabled = false };
            txbFornecedor = new TextBox { Location = new Point(166, 24), Width = 330, Enabled = false };
            btnAbrirXml = new Button { Text = "Abrir XML da NF-e", Location = new Point(510, 20), Size = new Size(140, 28) };
            btnAbrirXml.Click += btnAbrirXml_Click;
            lblProdutoConsumo = new Label { Text = "NOTA COM PRODUTO DE USO E CONSUMO", Location = new Point(670, 26), AutoSize = true, ForeColor = Color.Firebrick, Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold), Visible = false };
            dgvProduto = new DataGridView
            {
                Location = new Point(10, 58), Size = new Size(1080, 460), AllowUserToAddRows = false, ReadOnly = true, RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            foreach (string coluna in new[] { "Item", "Código", "Descrição", "Unid.", "Custo unitário", "Quantidade", "Custo total", "Custo", "Preço venda", "Margem %",
                "Estoque após", "Desconto", "Custo anterior", "Lote", "Validade", "Preço prazo", "Base IPI", "IPI", "Base ICMS", "ICMS", "CFOP", "CST",
                "ICMS ST", "FCP", "Custo nota", "Bonificação", "Custo ant.", "Estoque antes" })
                dgvProduto.Columns.Add(coluna, coluna);
            lblTotais = new Label { Location = new Point(10, 526), AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            Controls.AddRange(new Control[] { txbCodigo, txbCodFornecedor, txbFornecedor, btnAbrirXml, lblProdutoConsumo, dgvProduto, lblTotais });
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Entrada de Mercadoria";
            Load += EntradaMercadoria_Load;
        }

        private TextBox txbCodigo, txbCodFornecedor, txbFornecedor;
        private Button btnAbrirXml;
        private Label lblProdutoConsumo, lblTotais;
        private DataGridView dgvProduto;
    }
}
