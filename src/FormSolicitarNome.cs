/*
 * Modal dialog that collects a non-blank name before a chat starts and exposes it through
 * NomeInformado. Confirming, by button click or Enter in the text box, rejects empty or
 * whitespace-only input with a warning and keeps the dialog open. Otherwise it stores the trimmed
 * text and closes with OK. Cancelling, by button or Escape, clears the name and closes with
 * Cancel, so callers should read NomeInformado only after an OK result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Principal
{
    public class FormSolicitarNome : Form
    {
        /// <summary>
        /// Stays null until a confirmation succeeds, and is reset to null on cancel.
        /// </summary>
        public string NomeInformado { get; private set; }

        private System.ComponentModel.IContainer components = null;

        public FormSolicitarNome()
        {
            InitializeComponent();
            StartPosition = FormStartPosition.CenterParent;
        }

        private void FormSolicitarNome_Load(object sender, EventArgs e)
        {
            txtNome.Focus();
        }

        private void btnConfirmar_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtNome.Text))
            {
                MessageBox.Show("Por favor, informe seu nome para continuar!",
                    "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtNome.Focus();
                return;
            }

            // Trimming stores input "  abc  " as "abc"; the blank check above ensures the stored
            // value is never empty.
            NomeInformado = txtNome.Text.Trim();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancelar_Click(object sender, EventArgs e)
        {
            NomeInformado = null;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Handling Enter and Escape here lets the text box drive both the confirm and cancel
        /// paths; SuppressKeyPress stops the key from also reaching the box as typed input.
        /// </summary>
        private void txtNome_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                btnConfirmar_Click(sender, e);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                btnCancelar_Click(sender, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            panelTopo = new System.Windows.Forms.Panel();
            lblSubtitulo = new System.Windows.Forms.Label();
            lblTitulo = new System.Windows.Forms.Label();
            panelConteudo = new System.Windows.Forms.Panel();
            txtNome = new System.Windows.Forms.TextBox();
            lblInstrucao = new System.Windows.Forms.Label();
            panelRodape = new System.Windows.Forms.Panel();
            btnCancelar = new System.Windows.Forms.Button();
            btnConfirmar = new System.Windows.Forms.Button();
            panelTopo.SuspendLayout();
            panelConteudo.SuspendLayout();
            panelRodape.SuspendLayout();
            SuspendLayout();
            // 
            // panelTopo
            // 
            panelTopo.BackColor = Color.FromArgb(1, 150, 170);
            panelTopo.Controls.Add(lblSubtitulo);
            panelTopo.Controls.Add(lblTitulo);
            panelTopo.Dock = System.Windows.Forms.DockStyle.Top;
            panelTopo.Location = new System.Drawing.Point(0, 0);
            panelTopo.Name = "panelTopo";
            panelTopo.Size = new System.Drawing.Size(450, 100);
            panelTopo.TabIndex = 0;
            // 
            // lblSubtitulo
            // 
            lblSubtitulo.AutoSize = true;
            lblSubtitulo.Font = new System.Drawing.Font("Segoe UI", 10F);
            lblSubtitulo.ForeColor = Color.FromArgb(230, 245, 250);
            lblSubtitulo.Location = new System.Drawing.Point(22, 58);
            lblSubtitulo.Name = "lblSubtitulo";
            lblSubtitulo.Size = new System.Drawing.Size(296, 19);
            lblSubtitulo.TabIndex = 1;
            lblSubtitulo.Text = "Estamos aqui para ajudar! Vamos começar? 🚀";
            // 
            // lblTitulo
            // 
            lblTitulo.AutoSize = true;
            lblTitulo.Font = new System.Drawing.Font("Segoe UI", 16F, FontStyle.Bold);
            lblTitulo.ForeColor = Color.White;
            lblTitulo.Location = new System.Drawing.Point(20, 20);
            lblTitulo.Name = "lblTitulo";
            lblTitulo.Size = new System.Drawing.Size(268, 30);
            lblTitulo.TabIndex = 0;
            lblTitulo.Text = "Chat Suporte ObvaNo";
            // 
            // panelConteudo
            // 
            panelConteudo.BackColor = Color.White;
            panelConteudo.Controls.Add(txtNome);
            panelConteudo.Controls.Add(lblInstrucao);
            panelConteudo.Dock = System.Windows.Forms.DockStyle.Fill;
            panelConteudo.Location = new System.Drawing.Point(0, 100);
            panelConteudo.Name = "panelConteudo";
            panelConteudo.Size = new System.Drawing.Size(450, 130);
            panelConteudo.TabIndex = 1;
            // 
            // txtNome
            // 
            txtNome.BackColor = Color.White;
            txtNome.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            txtNome.Font = new System.Drawing.Font("Segoe UI", 12F);
            txtNome.ForeColor = Color.FromArgb(64, 64, 64);
            txtNome.Location = new System.Drawing.Point(25, 60);
            txtNome.MaxLength = 100;
            txtNome.Name = "txtNome";
            txtNome.Size = new System.Drawing.Size(400, 29);
            txtNome.TabIndex = 1;
            txtNome.KeyDown += new System.Windows.Forms.KeyEventHandler(txtNome_KeyDown);
            // 
            // lblInstrucao
            // 
            lblInstrucao.AutoSize = true;
            lblInstrucao.Font = new System.Drawing.Font("Segoe UI", 10F);
            lblInstrucao.ForeColor = Color.FromArgb(64, 64, 64);
            lblInstrucao.Location = new System.Drawing.Point(25, 25);
            lblInstrucao.Name = "lblInstrucao";
            lblInstrucao.Size = new System.Drawing.Size(194, 19);
            lblInstrucao.TabIndex = 0;
            lblInstrucao.Text = "Como podemos chamar você?";
            // 
            // panelRodape
            // 
            panelRodape.BackColor = Color.FromArgb(245, 245, 245);
            panelRodape.Controls.Add(btnCancelar);
            panelRodape.Controls.Add(btnConfirmar);
            panelRodape.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelRodape.Location = new System.Drawing.Point(0, 230);
            panelRodape.Name = "panelRodape";
            panelRodape.Size = new System.Drawing.Size(450, 70);
            panelRodape.TabIndex = 2;
            // 
            // btnCancelar
            // 
            btnCancelar.BackColor = Color.White;
            btnCancelar.Cursor = System.Windows.Forms.Cursors.Hand;
            btnCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancelar.FlatAppearance.BorderColor = Color.FromArgb(200, 200, 200);
            btnCancelar.FlatAppearance.MouseDownBackColor = Color.FromArgb(230, 230, 230);
            btnCancelar.FlatAppearance.MouseOverBackColor = Color.FromArgb(250, 250, 250);
            btnCancelar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnCancelar.Font = new System.Drawing.Font("Segoe UI", 10F, FontStyle.Bold);
            btnCancelar.ForeColor = Color.FromArgb(100, 100, 100);
            btnCancelar.Location = new System.Drawing.Point(182, 15);
            btnCancelar.Name = "btnCancelar";
            btnCancelar.Size = new System.Drawing.Size(120, 40);
            btnCancelar.TabIndex = 1;
            btnCancelar.Text = "Cancelar";
            btnCancelar.UseVisualStyleBackColor = false;
            btnCancelar.Click += new System.EventHandler(btnCancelar_Click);
            // 
            // btnConfirmar
            // 
            btnConfirmar.BackColor = Color.FromArgb(1, 150, 170);
            btnConfirmar.Cursor = System.Windows.Forms.Cursors.Hand;
            btnConfirmar.FlatAppearance.BorderSize = 0;
            btnConfirmar.FlatAppearance.MouseDownBackColor = Color.FromArgb(1, 130, 150);
            btnConfirmar.FlatAppearance.MouseOverBackColor = Color.FromArgb(1, 170, 190);
            btnConfirmar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnConfirmar.Font = new System.Drawing.Font("Segoe UI", 10F, FontStyle.Bold);
            btnConfirmar.ForeColor = Color.White;
            btnConfirmar.Location = new System.Drawing.Point(321, 15);
            btnConfirmar.Name = "btnConfirmar";
            btnConfirmar.Size = new System.Drawing.Size(120, 40);
            btnConfirmar.TabIndex = 0;
            btnConfirmar.Text = "Iniciar Chat";
            btnConfirmar.UseVisualStyleBackColor = false;
            btnConfirmar.Click += new System.EventHandler(btnConfirmar_Click);
            // 
            // FormSolicitarNome
            // 
            AcceptButton = btnConfirmar;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = Color.White;
            CancelButton = btnCancelar;
            ClientSize = new System.Drawing.Size(450, 300);
            Controls.Add(panelConteudo);
            Controls.Add(panelRodape);
            Controls.Add(panelTopo);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormSolicitarNome";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Chat Suporte - Identificação";
            Load += new System.EventHandler(FormSolicitarNome_Load);
            panelTopo.ResumeLayout(false);
            panelTopo.PerformLayout();
            panelConteudo.ResumeLayout(false);
            panelConteudo.PerformLayout();
            panelRodape.ResumeLayout(false);
            ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panelTopo;
        private System.Windows.Forms.Label lblSubtitulo;
        private System.Windows.Forms.Label lblTitulo;
        private System.Windows.Forms.Panel panelConteudo;
        private System.Windows.Forms.TextBox txtNome;
        private System.Windows.Forms.Label lblInstrucao;
        private System.Windows.Forms.Panel panelRodape;
        private System.Windows.Forms.Button btnCancelar;
        private System.Windows.Forms.Button btnConfirmar;
    }
}
