/*
 * Yes/no dialog that asks whether to save a pending NFS-e for a closed service order, with opcao
 * reporting the choice.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Principal
{
    public class PerguntaEmiteNFSe : Form
    {
        /// <summary>
        /// True only for a Yes result, which only btnSim sets; btnNao, Escape or closing the window
        /// give false.
        /// </summary>
        public bool opcao { get { return DialogResult == DialogResult.Yes; } }

        public PerguntaEmiteNFSe()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            cabecalho = new System.Windows.Forms.Panel();
            lblEtapa = new System.Windows.Forms.Label();
            lblTitulo = new System.Windows.Forms.Label();
            lblSubtitulo = new System.Windows.Forms.Label();
            lblPergunta = new System.Windows.Forms.Label();
            quadro = new System.Windows.Forms.Panel();
            faixa = new System.Windows.Forms.Panel();
            lblSituacao = new System.Windows.Forms.Label();
            lblDetalhe = new System.Windows.Forms.Label();
            btnSim = new System.Windows.Forms.Button();
            btnNao = new System.Windows.Forms.Button();
            cabecalho.SuspendLayout();
            quadro.SuspendLayout();
            SuspendLayout();
            // 
            // cabecalho
            // 
            cabecalho.BackColor = Color.FromArgb(1, 150, 170);
            cabecalho.Controls.Add(lblEtapa);
            cabecalho.Controls.Add(lblTitulo);
            cabecalho.Controls.Add(lblSubtitulo);
            cabecalho.Location = new Point(0, 0);
            cabecalho.Name = "cabecalho";
            cabecalho.Size = new Size(536, 118);
            cabecalho.TabIndex = 0;
            // 
            // lblEtapa
            // 
            lblEtapa.Font = new System.Drawing.Font("Segoe UI", 9F, FontStyle.Bold);
            lblEtapa.ForeColor = Color.FromArgb(111, 222, 209);
            lblEtapa.Location = new System.Drawing.Point(24, 17);
            lblEtapa.Name = "lblEtapa";
            lblEtapa.Size = new System.Drawing.Size(488, 20);
            lblEtapa.TabIndex = 0;
            lblEtapa.Text = "ORDEM DE SERVIÇO  /  EMISSÃO FISCAL";
            // 
            // lblTitulo
            // 
            lblTitulo.Font = new System.Drawing.Font("Segoe UI", 22F, FontStyle.Bold);
            lblTitulo.ForeColor = Color.White;
            lblTitulo.Location = new System.Drawing.Point(22, 38);
            lblTitulo.Name = "lblTitulo";
            lblTitulo.Size = new System.Drawing.Size(492, 40);
            lblTitulo.TabIndex = 1;
            lblTitulo.Text = "Preparar NFS-e";
            // 
            // lblSubtitulo
            // 
            lblSubtitulo.ForeColor = Color.FromArgb(203, 224, 231);
            lblSubtitulo.Location = new System.Drawing.Point(24, 83);
            lblSubtitulo.Name = "lblSubtitulo";
            lblSubtitulo.Size = new System.Drawing.Size(488, 23);
            lblSubtitulo.TabIndex = 2;
            lblSubtitulo.Text = "A ordem foi fechada. A nota pode ser preparada agora.";
            // 
            // lblPergunta
            // 
            lblPergunta.Font = new System.Drawing.Font("Segoe UI", 11F, FontStyle.Bold);
            lblPergunta.ForeColor = Color.FromArgb(20, 49, 65);
            lblPergunta.Location = new System.Drawing.Point(24, 137);
            lblPergunta.Name = "lblPergunta";
            lblPergunta.Size = new System.Drawing.Size(488, 44);
            lblPergunta.TabIndex = 1;
            lblPergunta.Text = "Deseja gravar a nota com os serviços desta ordem?";
            // 
            // quadro
            // 
            quadro.BackColor = Color.FromArgb(231, 244, 244);
            quadro.Controls.Add(faixa);
            quadro.Controls.Add(lblSituacao);
            quadro.Controls.Add(lblDetalhe);
            quadro.Location = new System.Drawing.Point(24, 184);
            quadro.Name = "quadro";
            quadro.Size = new System.Drawing.Size(488, 83);
            quadro.TabIndex = 2;
            // 
            // faixa
            // 
            faixa.BackColor = Color.FromArgb(0, 119, 112);
            faixa.Dock = System.Windows.Forms.DockStyle.Left;
            faixa.Location = new System.Drawing.Point(0, 0);
            faixa.Name = "faixa";
            faixa.Size = new System.Drawing.Size(4, 83);
            faixa.TabIndex = 0;
            // 
            // lblSituacao
            // 
            lblSituacao.Font = new System.Drawing.Font("Segoe UI", 10F, FontStyle.Bold);
            lblSituacao.ForeColor = Color.FromArgb(0, 93, 86);
            lblSituacao.Location = new System.Drawing.Point(15, 11);
            lblSituacao.Name = "lblSituacao";
            lblSituacao.Size = new System.Drawing.Size(458, 20);
            lblSituacao.TabIndex = 1;
            lblSituacao.Text = "A nota será gravada como pendente";
            // 
            // lblDetalhe
            // 
            lblDetalhe.ForeColor = Color.FromArgb(49, 78, 89);
            lblDetalhe.Location = new System.Drawing.Point(15, 34);
            lblDetalhe.Name = "lblDetalhe";
            lblDetalhe.Size = new System.Drawing.Size(458, 42);
            lblDetalhe.TabIndex = 2;
            lblDetalhe.Text = "Na próxima tela, confira os dados e clique em Emitir quando estiver pronto para enviar à SEFAZ.";
            // 
            // btnSim
            // 
            btnSim.BackColor = Color.FromArgb(1, 150, 170);
            btnSim.DialogResult = System.Windows.Forms.DialogResult.Yes;
            btnSim.FlatAppearance.BorderSize = 0;
            btnSim.FlatAppearance.MouseOverBackColor = Color.FromArgb(0, 93, 87);
            btnSim.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnSim.Font = new System.Drawing.Font("Segoe UI", 10F, FontStyle.Bold);
            btnSim.ForeColor = Color.White;
            btnSim.Location = new System.Drawing.Point(346, 286);
            btnSim.Name = "btnSim";
            btnSim.Size = new System.Drawing.Size(166, 42);
            btnSim.TabIndex = 1;
            btnSim.Text = "&Gravar e conferir";
            btnSim.UseVisualStyleBackColor = false;
            // 
            // btnNao
            // 
            btnNao.BackColor = Color.White;
            btnNao.DialogResult = System.Windows.Forms.DialogResult.No;
            btnNao.FlatAppearance.BorderColor = Color.FromArgb(170, 189, 198);
            btnNao.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnNao.ForeColor = Color.FromArgb(34, 60, 74);
            btnNao.Location = new System.Drawing.Point(218, 286);
            btnNao.Name = "btnNao";
            btnNao.Size = new System.Drawing.Size(116, 42);
            btnNao.TabIndex = 0;
            btnNao.Text = "Agora &não";
            btnNao.UseVisualStyleBackColor = false;
            // 
            // PerguntaEmiteNFSe
            // 
            AcceptButton = btnNao;
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = Color.FromArgb(249, 251, 252);
            CancelButton = btnNao;
            ClientSize = new System.Drawing.Size(536, 348);
            Controls.Add(cabecalho);
            Controls.Add(lblPergunta);
            Controls.Add(quadro);
            Controls.Add(btnNao);
            Controls.Add(btnSim);
            Font = new System.Drawing.Font("Segoe UI", 9f);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PerguntaEmiteNFSe";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "NFS-e da ordem de serviço";
            cabecalho.ResumeLayout(false);
            quadro.ResumeLayout(false);
            ResumeLayout(false);
        }

        private System.Windows.Forms.Panel cabecalho;
        private System.Windows.Forms.Label lblEtapa;
        private System.Windows.Forms.Label lblTitulo;
        private System.Windows.Forms.Label lblSubtitulo;
        private System.Windows.Forms.Label lblPergunta;
        private System.Windows.Forms.Panel quadro;
        private System.Windows.Forms.Panel faixa;
        private System.Windows.Forms.Label lblSituacao;
        private System.Windows.Forms.Label lblDetalhe;
        private System.Windows.Forms.Button btnSim;
        private System.Windows.Forms.Button btnNao;
    }
}
