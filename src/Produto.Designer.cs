using System.Drawing;
using System.Windows.Forms;

namespace Principal
{
    partial class Produto
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>A caption over a text box, placed on the page; returns the box.</summary>
        static TextBox Caixa(Control pagina, string rotulo, int x, int y, int largura, bool editavel = true)
        {
            pagina.Controls.Add(new Label { Text = rotulo, Location = new Point(x, y), AutoSize = true });
            TextBox caixa = new TextBox { Location = new Point(x, y + 15), Width = largura, Enabled = editavel };
            pagina.Controls.Add(caixa);
            return caixa;
        }

        private void InitializeComponent()
        {
            menuStrip1 = new MenuStrip();
            salvarToolStripMenuItem = new ToolStripMenuItem { Text = "Salvar (F3)", ShortcutKeys = Keys.F3 };
            salvarToolStripMenuItem.Click += salvarToolStripMenuItem_Click;
            menuStrip1.Items.Add(salvarToolStripMenuItem);
            tabProduto = new TabControl { Location = new Point(6, 30), Size = new Size(916, 560) };
            tabGerais = new TabPage("Gerais");
            tabConsumer = new TabPage("Consumer");
            tabProduto.TabPages.Add(tabGerais);
            tabProduto.TabPages.Add(tabConsumer);

            txbCodigo = Caixa(tabGerais, "Código", 10, 8, 80);
            txbCodigo.Leave += txbCodigo_Leave;
            txbEAN = Caixa(tabGerais, "EAN", 100, 8, 130);
            txbDescricao = Caixa(tabGerais, "Descrição", 240, 8, 330);
            txbDescricaoResumida = Caixa(tabGerais, "Descrição resumida", 580, 8, 200);
            chkInativo = new CheckBox { Text = "Inativo", Location = new Point(800, 24), AutoSize = true };
            txbDescricaoCompleta = Caixa(tabGerais, "Descrição completa", 10, 50, 560);
            tabGerais.Controls.Add(new Label { Text = "Tipo do produto", Location = new Point(580, 50), AutoSize = true });
            cmbTipoProduto = new ComboBox { Location = new Point(580, 65), Width = 310, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbTipoProduto.Items.AddRange(new object[] { "0 - Mercadoria para revenda", "1 - Matéria-prima", "2 - Embalagem", "3 - Produto em processo",
                "4 - Produto acabado", "5 - Subproduto", "6 - Produto intermediário", "7 - Material de uso e consumo", "8 - Ativo imobilizado", "9 - Serviços" });
            cmbTipoProduto.SelectedIndex = 0;

            txbCodSecao = Caixa(tabGerais, "Seção", 10, 92, 60);
            txbCodSecao.Leave += txbCodSecao_Leave;
            txbSecao = Caixa(tabGerais, "", 80, 92, 200, false);
            txbUnidade = Caixa(tabGerais, "Unidade", 290, 92, 50);
            txbNCM = Caixa(tabGerais, "NCM", 350, 92, 90);
            txbNCM.Leave += txbNCM_Leave;
            txbDescricaoNCM = Caixa(tabGerais, "Descrição NCM", 450, 92, 330, false);
            txbCEST = Caixa(tabGerais, "CEST", 790, 92, 100);

            txbCodTributacao = Caixa(tabGerais, "Tributação", 10, 134, 60);
            txbCodTributacao.Leave += txbCodTributacao_Leave;
            txbNomeTributacao = Caixa(tabGerais, "", 80, 134, 200, false);
            tabGerais.Controls.Add(new Label { Text = "CST PIS", Location = new Point(290, 134), AutoSize = true });
            cmbCSTPISCOFINS = new ComboBox { Location = new Point(290, 149), Width = 60, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbCSTPISCOFINS.Items.AddRange(new object[] { "01", "02", "03", "04", "05", "06", "07", "08", "09", "49", "99" });
            txbCodCSTIBSCBS = Caixa(tabGerais, "CST IBS/CBS", 360, 134, 70);
            txbCodClassTrib = Caixa(tabGerais, "Class. trib.", 440, 134, 80);
            txbCodFabricante = Caixa(tabGerais, "Cód. fabricante", 530, 134, 110);
            txbCodFamilia = Caixa(tabGerais, "Família", 650, 134, 70);
            txbQuantidadeEmbalagem = Caixa(tabGerais, "Qtd. embalagem", 730, 134, 90);

            txbPrecoCusto = Caixa(tabGerais, "Preço custo", 10, 176, 90);
            txbPrecoVenda = Caixa(tabGerais, "Preço venda", 110, 176, 90);
            txbPrecoPrazo = Caixa(tabGerais, "Preço a prazo", 210, 176, 90);
            txbPrecoPromocao = Caixa(tabGerais, "Preço promoção", 310, 176, 90);
            txbDataInicialPromocao = Caixa(tabGerais, "Início promoção", 410, 176, 90);
            txbDataFinalPromocao = Caixa(tabGerais, "Fim promoção", 510, 176, 90);
            txbCodPromocao = Caixa(tabGerais, "Cód. promoção", 610, 176, 80, false);
            txbPrecoDiferenciaGelado = Caixa(tabGerais, "Dif. gelado", 700, 176, 90);

            txbEstoque = Caixa(tabGerais, "Estoque inicial", 10, 218, 90);
            txbEstoqueMinimo = Caixa(tabGerais, "Estoque mínimo", 110, 218, 90);
            txbEstoqueMaximo = Caixa(tabGerais, "Estoque máximo", 210, 218, 90);
            txbCorredor = Caixa(tabGerais, "Corredor", 310, 218, 80);
            txbPrateleira = Caixa(tabGerais, "Prateleira", 400, 218, 80);
            txbCodPontoImpressao = Caixa(tabGerais, "Ponto impressão", 490, 218, 90);
            txbCodVasilhame = Caixa(tabGerais, "Vasilhame", 590, 218, 80);
            txbDiasUsoContinuo = Caixa(tabGerais, "Dias uso contínuo", 680, 218, 100);

            chkPermiteDecimal = new CheckBox { Text = "Permite decimal", Location = new Point(10, 262), AutoSize = true };
            chkEnviaForcaVendas = new CheckBox { Text = "Envia força de vendas", Location = new Point(150, 262), AutoSize = true };
            chkImprimirFicha = new CheckBox { Text = "Imprimir ficha", Location = new Point(320, 262), AutoSize = true };
            chkUsoContinuo = new CheckBox { Text = "Uso contínuo", Location = new Point(450, 262), AutoSize = true };
            chkProdutoBalanca = new CheckBox { Text = "Produto de balança", Location = new Point(580, 262), AutoSize = true };
            radioPeso = new RadioButton { Text = "Peso", Location = new Point(730, 260), Width = 60 };
            radioUnidade = new RadioButton { Text = "Unidade", Location = new Point(800, 260), Width = 90 };

            txbCodigoBal = Caixa(tabGerais, "Cód. balança", 10, 290, 80);
            txbDescricaoBalanca = Caixa(tabGerais, "Descrição balança", 100, 290, 250);
            txbDiasValidade = Caixa(tabGerais, "Validade (dias)", 360, 290, 80);
            txbCodProdutoANP = Caixa(tabGerais, "Cód. ANP", 450, 290, 90);
            txbDescricaoProdutoANP = Caixa(tabGerais, "Descrição ANP", 550, 290, 270);

            txbMarca = Caixa(tabGerais, "Marca", 10, 332, 110);
            txbModelo = Caixa(tabGerais, "Modelo", 130, 332, 140);
            txbAno = Caixa(tabGerais, "Ano", 280, 332, 60);
            txbChassi = Caixa(tabGerais, "Chassi", 350, 332, 150);
            txbMotor = Caixa(tabGerais, "Motor", 510, 332, 100);
            txbFrota = Caixa(tabGerais, "Frota", 620, 332, 80);
            txbVersao = Caixa(tabGerais, "Versão", 710, 332, 90);
            txbCor = Caixa(tabGerais, "Cor", 810, 332, 80);

            tabGerais.Controls.Add(new Label { Text = "EANs", Location = new Point(10, 376), AutoSize = true });
            dgvEAN = new DataGridView
            {
                Location = new Point(10, 392), Size = new Size(240, 130), AllowUserToAddRows = false, AllowUserToDeleteRows = true,
                RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            dgvEAN.Columns.Add("EAN", "EAN");
            btnAdicionarEAN = new Button { Text = "+ EAN", Location = new Point(260, 392), Size = new Size(60, 24) };
            btnAdicionarEAN.Click += btnAdicionarEAN_Click;
            tabGerais.Controls.Add(new Label { Text = "Imagem (duplo clique escolhe, botão direito remove)", Location = new Point(400, 376), AutoSize = true });
            picImagemProduto = new PictureBox { Location = new Point(400, 392), Size = new Size(160, 130), BorderStyle = BorderStyle.FixedSingle, SizeMode = PictureBoxSizeMode.Zoom };
            picImagemProduto.MouseDown += picImagemProduto_MouseDown;
            tabGerais.Controls.AddRange(new Control[] { chkInativo, cmbTipoProduto, cmbCSTPISCOFINS, chkPermiteDecimal, chkEnviaForcaVendas, chkImprimirFicha,
                chkUsoContinuo, chkProdutoBalanca, radioPeso, radioUnidade, dgvEAN, btnAdicionarEAN, picImagemProduto });

            chkBotaoConsumer = new CheckBox { Text = "Botão Consumer", Location = new Point(10, 12), AutoSize = true };
            tabConsumer.Controls.Add(chkBotaoConsumer);
            txbDescricaoConsumer = Caixa(tabConsumer, "Descrição Consumer", 10, 40, 400);

            ClientSize = new Size(928, 596);
            Controls.Add(tabProduto);
            Controls.Add(menuStrip1);
            MainMenuStrip = menuStrip1;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Cadastro de Produto";
            Load += Produto_Load;
        }

        private MenuStrip menuStrip1;
        private ToolStripMenuItem salvarToolStripMenuItem;
        private TabControl tabProduto;
        private TabPage tabGerais, tabConsumer;
        private TextBox txbCodigo, txbEAN, txbDescricao, txbDescricaoResumida, txbDescricaoCompleta, txbCodSecao, txbSecao, txbUnidade, txbNCM,
            txbDescricaoNCM, txbCEST, txbCodTributacao, txbNomeTributacao, txbCodCSTIBSCBS, txbCodClassTrib, txbCodFabricante, txbCodFamilia,
            txbQuantidadeEmbalagem, txbPrecoCusto, txbPrecoVenda, txbPrecoPrazo, txbPrecoPromocao, txbDataInicialPromocao, txbDataFinalPromocao,
            txbCodPromocao, txbPrecoDiferenciaGelado, txbEstoque, txbEstoqueMinimo, txbEstoqueMaximo, txbCorredor, txbPrateleira,
            txbCodPontoImpressao, txbCodVasilhame, txbDiasUsoContinuo, txbCodigoBal, txbDescricaoBalanca, txbDiasValidade, txbCodProdutoANP,
            txbDescricaoProdutoANP, txbMarca, txbModelo, txbAno, txbChassi, txbMotor, txbFrota, txbVersao, txbCor, txbDescricaoConsumer;
        private CheckBox chkInativo, chkPermiteDecimal, chkEnviaForcaVendas, chkImprimirFicha, chkUsoContinuo, chkProdutoBalanca, chkBotaoConsumer;
        private RadioButton radioPeso, radioUnidade;
        private ComboBox cmbTipoProduto, cmbCSTPISCOFINS;
        private DataGridView dgvEAN;
        private Button btnAdicionarEAN;
        private PictureBox picImagemProduto;
    }
}
