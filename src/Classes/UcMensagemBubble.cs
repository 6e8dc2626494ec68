/*
 * Chat bubble that lays out a sender/time label over a wrapped text label and grows or shrinks to
 * fit them. SetMensagem fills the labels and picks the background by who sent the message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Principal.Classes
{
    /// <summary>
    /// One chat message: sender and time over the text. It sizes itself to its content and wraps
    /// the text within MaximumSize.Width, which ChatSuporteControl sets before aligning it.
    /// </summary>
    public class UcMensagemBubble : UserControl
    {
        private readonly Label lblRemetente = new Label { AutoSize = true, Location = new Point(10, 6), Font = new Font("Segoe UI", 8f, FontStyle.Bold), ForeColor = Color.FromArgb(0, 128, 105) };
        private readonly Label lblTexto = new Label { AutoSize = false, Location = new Point(10, 24), Font = new Font("Segoe UI", 10f), ForeColor = Color.FromArgb(37, 49, 55) };

        public UcMensagemBubble()
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // The right and bottom padding give the 10 px and 8 px margins around the labels when
            // the control auto-sizes.
            Padding = new Padding(0, 0, 10, 8);
            Controls.Add(lblRemetente);
            Controls.Add(lblTexto);
        }

        public void SetMensagem(string remetente, DateTime dataHora, string texto, bool enviadoPeloCliente)
        {
            // HH gives a 24-hour clock, e.g. 14:05.
            lblRemetente.Text = remetente + "  " + dataHora.ToString("HH:mm");
            lblTexto.Text = texto;
            BackColor = enviadoPeloCliente ? Color.FromArgb(217, 253, 211) : Color.White;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            // The 20 is the text's 10 px left offset plus the 10 px right padding. For example, a
            // MaximumSize.Width of 500 gives 480; with no maximum set, the text wraps at 400.
            int largura = MaximumSize.Width > 0 ? MaximumSize.Width - 20 : 400;
            lblTexto.Size = TextRenderer.MeasureText(lblTexto.Text, lblTexto.Font, new Size(largura, 0), TextFormatFlags.WordBreak);
            // The label is sized before base layout runs, so auto-size measures the wrapped
            // height.
            base.OnLayout(e);
        }
    }
}
