/*
 * Builds a support chat panel with a colored title bar holding title and status labels, a top-down
 * scrolling list of messages, and a bottom bar with a multiline box and a send button. Sending, by
 * the button or by Enter without Shift, trims the text, clears the box, shows the message at once
 * as the client's, and then awaits OnEnviarMensagemAsync. If that callback throws, a system
 * message is added instead. Each message sits in its own row panel holding a bubble. Sizing and
 * alignment are queued with BeginInvoke, and the list then scrolls to its last row.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Principal
{
    public class ChatSuporteControl : UserControl
    {
        private Panel topBar;
        private Label lblTitulo, lblStatus;

        private Panel panelMensagens;
        private FlowLayoutPanel flpMensagens;

        private Panel bottomBar;
        private TextBox txtMensagem;
        private Button btnEnviar;

        /// <summary>
        /// Receives the trimmed text after it is already shown. When null, messages are only
        /// displayed locally. Any exception it throws becomes a "Sistema" message.
        /// </summary>
        public Func<string, Task> OnEnviarMensagemAsync;

        public ChatSuporteControl() { InicializarUI(); }

        private void InicializarUI()
        {
            // Layout stays suspended while every child is built and is resumed with a forced
            // layout at the end of the method.
            SuspendLayout();
            Controls.Clear();

            Dock = DockStyle.Fill;
            BackColor = Color.White;

            topBar = new Panel
            {
                Dock = DockStyle.Top,
                Height = 52,
                BackColor = Color.FromArgb(33, 150, 243)
            };

            lblTitulo = new Label
            {
                Text = "Suporte",
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 12f, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(14, 14)
            };

            lblStatus = new Label
            {
                Text = "Online",
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9f),
                AutoSize = true,
                Location = new Point(90, 17)
            };

            topBar.Controls.Add(lblTitulo);
            topBar.Controls.Add(lblStatus);

            bottomBar = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 78,
                BackColor = Color.White,
                Padding = new Padding(10)
            };

            btnEnviar = new Button
            {
                Text = "Enviar",
                Dock = DockStyle.Right,
                Width = 110,
                Font = new Font("Segoe UI", 10f, FontStyle.Bold)
            };
            // The handler awaits the send, so the click returns to the message loop while the
            // callback runs.
            btnEnviar.Click += async (s, e) => await EnviarAtualAsync();

            txtMensagem = new TextBox
            {
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                Font = new Font("Segoe UI", 10f),
                Dock = DockStyle.Fill
            };

            txtMensagem.KeyDown += async (s, e) =>
            {
                if (e.KeyCode == Keys.Return && !e.Shift)
                {
                    // Suppressing the key press keeps Enter from inserting a newline. Shift+Enter
                    // skips this branch and adds a line break, since the box is multiline.
                    e.SuppressKeyPress = true;
                    await EnviarAtualAsync();
                }
            };

            // WinForms docks later-added controls first, so the right-docked button takes its 110
            // px before the Fill text box takes the rest.
            bottomBar.Controls.Add(txtMensagem);
            bottomBar.Controls.Add(btnEnviar);

            panelMensagens = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(245, 245, 245)
            };

            flpMensagens = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                WrapContents = false,
                FlowDirection = FlowDirection.TopDown,
                Padding = new Padding(10),
                BackColor = Color.Transparent
            };

            panelMensagens.Controls.Add(flpMensagens);

            // The Fill panel is added before both bars, so the bars claim the top and bottom edges
            // and the message area gets what is left.
            Controls.Add(panelMensagens);
            Controls.Add(bottomBar);
            Controls.Add(topBar);

            ResumeLayout(true);
        }

        public void SetStatus(string status) => lblStatus.Text = status;

        public void AddMensagem(string remetente, DateTime dataHora, string texto, bool enviadoPeloCliente)
        {
            // The row width is the list's client width minus 30, never under 100. For example, a
            // 400 px list gives 370 and a 120 px list gives 100. The Tag records the side that
            // AjustarRowEBubble reads back.
            var row = new Panel
            {
                Width = Math.Max(100, flpMensagens.ClientSize.Width - 30),
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent,
                Margin = new Padding(0, 6, 0, 6),
                Tag = enviadoPeloCliente ? "RIGHT" : "LEFT"
            };

            var bubble = new Principal.Classes.UcMensagemBubble();
            bubble.SetMensagem(remetente, dataHora, texto, enviadoPeloCliente);

            row.Controls.Add(bubble);
            flpMensagens.Controls.Add(row);

            // Queued rather than run now, so the adjustment and scroll happen after the new row
            // has been added and laid out.
            row.BeginInvoke(new Action(() =>
            {
                AjustarRowEBubble(row, bubble);
                ScrollParaFim();
            }));
        }

        private void AjustarRowEBubble(Panel row, Control bubble)
        {
            int largPainel = Math.Max(100, flpMensagens.ClientSize.Width - 30);
            // The row is AutoSize, so only a minimum keeps it at the panel's width.
            row.MinimumSize = new Size(largPainel, 0);

            // The bubble is capped at 70% of the row, and a height of 0 leaves its height free. A
            // 370 px row allows at most 259 px.
            bubble.MaximumSize = new Size((int)(row.Width * 0.70), 0);
            bubble.PerformLayout();

            // A missing Tag falls back to left alignment.
            string direita = row.Tag?.ToString() ?? "LEFT";
            // Right-side bubbles keep a 10 px gap. For example, a 370 px row with a 200 px bubble
            // gives Left = 160.
            if (direita == "RIGHT") bubble.Left = row.Width - bubble.Width - 10;
            else bubble.Left = 10;

            bubble.Top = 0;
        }

        private void ScrollParaFim()
        {
            if (flpMensagens.Controls.Count <= 0) return;

            var ultimo = flpMensagens.Controls[flpMensagens.Controls.Count - 1];
            flpMensagens.ScrollControlIntoView(ultimo);
        }

        private async Task EnviarAtualAsync()
        {
            // Whitespace-only input is ignored, and the box is then left untouched.
            string texto = (txtMensagem.Text ?? "").Trim();
            if (string.IsNullOrEmpty(texto)) return;

            txtMensagem.Clear();
            txtMensagem.Focus();

            // The local echo comes before the callback. A failed send therefore leaves the message
            // visible and adds a second error message below it.
            AddMensagem("Você", DateTime.Now, texto, true);

            if (OnEnviarMensagemAsync != null)
            {
                try { await OnEnviarMensagemAsync(texto); }
                catch
                {
                    AddMensagem("Sistema", DateTime.Now, "Falha ao enviar. Verifique a conexão.", false);
                }
            }
        }
    }
}
