/*
 * Defines a chat message record and a self-drawn control that paints a conversation from it.
 * Adicionar wraps each message in a Balao, decoding any image into its own bitmap, and keeps the
 * list sorted. It does not lay out or repaint, so a new bubble appears only after Recalcular runs.
 * Recalcular caches every bubble's rectangles and sets the control's height to fit the content, so
 * the control grows inside its parent. OnPaint only draws those cached rectangles, and the mouse
 * handlers hit-test them for the copy menu, opening images and the hand cursor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Principal
{

    /// <summary>
    /// Cliente puts the bubble on the right in green with no name. Adicionar empties ImagemBytes
    /// and may prefix Texto, changing the caller's object.
    /// </summary>
    internal sealed class MensagemChat
    {
        public int Codigo;
        public string Texto, Remetente;
        public DateTime DataHora;
        public bool Cliente;
        public byte[] ImagemBytes;
    }

    [ToolboxItem(false)]
    public sealed class ConversaControl : Control
    {
        /// <summary>
        /// Holds the layout rectangles written by Recalcular and read by painting and hit-testing.
        /// It owns the decoded Image.
        /// </summary>
        private sealed class Balao : IDisposable
        {
            public MensagemChat Mensagem;
            public Image Imagem;
            public Rectangle Corpo, Texto, Foto, Nome, Rodape, Data;
            public bool MostrarData;
            public void Dispose() { if (Imagem != null) Imagem.Dispose(); }
        }

        private readonly List<Balao> _baloes = new List<Balao>();
        private readonly Font _texto = new Font("Segoe UI", 9F), _nome = new Font("Segoe UI", 8F, FontStyle.Bold),
            _hora = new Font("Segoe UI", 7.5F), _vazioTitulo = new Font("Segoe UI", 11F, FontStyle.Bold);

        private readonly ContextMenuStrip _menu = new ContextMenuStrip();
        private Balao _selecionado;
        /// <summary>
        /// Re-entry guard: setting Height inside Recalcular raises OnSizeChanged, which would
        /// otherwise start a nested layout pass.
        /// </summary>
        private bool _recalculando;

        // Formatação única para desenhar e medir.
        private const TextFormatFlags Formato = TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl
            | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding;

        public event Action PedirFoco;
        public event Action<Image> AbrirImagem;
        public bool MenuAberto { get { return _menu.Visible; } }

        public ConversaControl()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Not selectable, so clicks never give it focus. PedirFoco lets the owner put focus
            // back where it wants.
            SetStyle(ControlStyles.Selectable, false);
            BackColor = Color.FromArgb(239, 234, 226); TabStop = false;
            ToolStripMenuItem m = new ToolStripMenuItem("Copiar mensagem");
            // Acts on the bubble chosen by the last mouse press. A clipboard that cannot be
            // accessed gets a beep instead of an exception.
            m.Click += delegate { if (_selecionado == null || string.IsNullOrEmpty(_selecionado.Mensagem.Texto)) return;
                try { Clipboard.SetText(_selecionado.Mensagem.Texto); }
                catch (System.Runtime.InteropServices.ExternalException) { System.Media.SystemSounds.Beep.Play(); } };
            _menu.Items.Add(m);
            _menu.Closed += delegate { if (PedirFoco != null) PedirFoco(); };
        }

        internal void Adicionar(MensagemChat mensagem)
        {
            Balao b = new Balao { Mensagem = mensagem };
            if (mensagem.ImagemBytes != null && mensagem.ImagemBytes.Length > 0)
            // Cópia independente do buffer: o balão sobrevive à mensagem de origem.
            try { using (System.IO.MemoryStream ms = new System.IO.MemoryStream(mensagem.ImagemBytes))
                  using (Image original = Image.FromStream(ms)) b.Imagem = new Bitmap(original); }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine("Imagem inválida no chat: " + ex.Message);
                // A failed decode leaves the bubble as text only, with this notice put in front of
                // the caller's text.
                mensagem.Texto = "[Imagem indisponível]\n" + mensagem.Texto; }
            // Runs whether or not an image was present, because the if covers only the try
            // statement.
            mensagem.ImagemBytes = null;
            _baloes.Add(b);
            // Re-sorted on every add: first by DataHora, then by Codigo when times are equal. Two
            // messages sent at the same second therefore stay ordered by code.
            _baloes.Sort(delegate(Balao x, Balao y) {
                int c = x.Mensagem.DataHora.CompareTo(y.Mensagem.DataHora);
                return c == 0 ? x.Mensagem.Codigo.CompareTo(y.Mensagem.Codigo) : c; });
        }

        public void Limpar()
        {
            foreach (Balao b in _baloes) b.Dispose();
            _baloes.Clear();
            _selecionado = null;
            Recalcular();
        }

        protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); Recalcular(); }

        public void Recalcular()
        {
            // Below 80 px the previous layout is kept unchanged.
            if (_recalculando || Width < 80) return;
            int larguraLinha = Width;
            _recalculando = true;
            try
            {
            int y = 12;
            DateTime ultimaData = DateTime.MinValue;
            foreach (Balao b in _baloes)
            {
                // ultimaData starts at MinValue, so the first bubble always gets a date band. Each
                // later change of calendar day adds a 24 px band plus a 12 px gap.
                b.MostrarData = b.Mensagem.DataHora.Date != ultimaData;
                if (b.MostrarData) { b.Data = new Rectangle(0, y, Width, 24); y += 36; }
                ultimaData = b.Mensagem.DataHora.Date;
                // The bubble limit is the width minus 72, clamped to 100–326. For example, width
                // 300 gives 228, width 500 gives 326 and width 150 gives 100.
                int maximo = Math.Max(100, Math.Min(326, Width - 72));
                string txt = b.Mensagem.Texto ?? "";
                Size fTexto = TextRenderer.MeasureText(txt, _texto, new Size(maximo - 24, 100000), Formato);
                int fw = 0, fh = 0;
                if (b.Imagem != null)
                {
                    // The image is scaled to fit maximo−16 wide and 205 tall, and never enlarged.
                    // An 800×600 image with maximo 326 scales by min(0.3875, 0.3417) to 273×205.
                    double escala = Math.Min(1.0, Math.Min((maximo - 16.0) / b.Imagem.Width, 205.0 / b.Imagem.Height));
                    fw = Math.Max(1, (int)(b.Imagem.Width * escala));
                    fh = Math.Max(1, (int)(b.Imagem.Height * escala));
                }
                string nomeMolde = string.IsNullOrWhiteSpace(b.Mensagem.Remetente) ? "Suporte" : b.Mensagem.Remetente;
                int nomeLargura = b.Mensagem.Cliente ? 0 : TextRenderer.MeasureText(nomeMolde, _nome).Width;
                // The width is the largest of text+24, photo+16 and name+24, at least 106, and
                // capped at maximo. A client's 50 px text gives 106.
                int bw = Math.Min(maximo, Math.Max(106, Math.Max(Math.Max(fTexto.Width + 24, fw + 16), nomeLargura + 24)));
                // O molde de medição só fixa uma largura segura; cada linha é medida de novo dentro dela.
                fTexto = TextRenderer.MeasureText(txt, _texto, new Size(bw - 24, 100000), Formato);
                // Client bubbles align to the right edge, others to the left, both with an 18 px
                // margin.
                int x = b.Mensagem.Cliente ? Width - bw - 18 : 18;
                int cy = y + 10;
                b.Nome = Rectangle.Empty;
                if (!b.Mensagem.Cliente) { b.Nome = new Rectangle(x + 12, cy, bw - 24, 18); cy += 21; }
                b.Foto = Rectangle.Empty;
                if (b.Imagem != null) { b.Foto = new Rectangle(x + (bw - fw) / 2, cy, fw, fh); cy += fh + 8; }
                // Empty text gets zero height, so OnPaint skips drawing it.
                int th = txt.Length == 0 ? 0 : fTexto.Height;
                b.Texto = new Rectangle(x + 12, cy, bw - 24, th); cy += th + 6;
                b.Rodape = new Rectangle(x + 10, cy, bw - 20, 16);
                // The body extends 23 px below the text to hold the 16 px footer. For example,
                // y=48 with 15 px of text gives a body 54 tall, and the next bubble starts at 114.
                b.Corpo = new Rectangle(x, y, bw, cy + 23 - y);
                y = b.Corpo.Bottom + 12;
            }
            // The height is never less than the parent's client height, or 374 with no parent, so
            // the background fills the view.
            int minimo = Parent == null ? 374 : Parent.ClientSize.Height;
            Height = Math.Max(minimo, y + 8);
            Invalidate();
            } finally { _recalculando = false; }
            // Realocar a barra pode alterar a largura; o laço volta a medir o layout real.
            if (Width != larguraLinha) Recalcular();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics; g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // Arcs repeat every 36 px, with odd rows shifted by 18. The start is snapped down to a
            // multiple of 36 from the clip top, so the pattern stays aligned while only the
            // visible rows are drawn.
            using (Pen pen = new Pen(Color.FromArgb(227, 221, 212), 1F))
                for (int yy = Math.Max(0, e.ClipRectangle.Top / 36 * 36); yy < e.ClipRectangle.Bottom; yy += 36)
                    for (int xx = 16 + (yy / 36 % 2) * 18; xx < Width; xx += 36) g.DrawArc(pen, xx, yy, 8, 8, 25, 240);
            if (_baloes.Count == 0)
            {
                int centro = Math.Max(30, Height / 2 - 48);
                TextRenderer.DrawText(g, "Como podemos ajudar?", _vazioTitulo, new Rectangle(20, centro, Width - 40, 28),
                    Color.FromArgb(74, 101, 94), TextFormatFlags.HorizontalCenter);
                TextRenderer.DrawText(g, "Envie uma mensagem para iniciar seu atendimento.", _hora,
                    new Rectangle(20, centro + 34, Width - 40, 42), Color.FromArgb(112, 126, 122),
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.WordBreak);
                return;
            }
            foreach (Balao b in _baloes)
            {
                if (b.MostrarData && b.Data.IntersectsWith(e.ClipRectangle))
                {
                    // The label is chosen against today's date at paint time, so "HOJE" becomes
                    // "ONTEM" on a repaint after midnight.
                    string data = b.Mensagem.DataHora.Date == DateTime.Today ? "HOJE"
                        : b.Mensagem.DataHora.Date == DateTime.Today.AddDays(-1) ? "ONTEM" : b.Mensagem.DataHora.ToString("dd/MM/yyyy");
                    Size ds = TextRenderer.MeasureText(data, _hora);
                    Rectangle pst = new Rectangle((Width - ds.Width - 24) / 2, b.Data.Y, ds.Width + 24, 24);
                    using (System.Drawing.Drawing2D.GraphicsPath gp = ChatSuporte.CaminhoArredondado(pst, 12))
                    using (Brush br = new SolidBrush(Color.FromArgb(251, 250, 246))) g.FillPath(br, gp);
                    TextRenderer.DrawText(g, data, _hora, pst, Color.FromArgb(104, 119, 123), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                }
                // Inflated by 6 so the shadow offset and the tails, which reach 5 px outside the
                // body, are still repainted.
                if (!Rectangle.Inflate(b.Corpo, 6, 6).IntersectsWith(e.ClipRectangle)) continue;
                Rectangle sombra = b.Corpo; sombra.Offset(0, 1);
                using (System.Drawing.Drawing2D.GraphicsPath gp = ChatSuporte.CaminhoArredondado(sombra, 16))
                using (Brush s = new SolidBrush(Color.FromArgb(32, 90, 70, 50))) g.FillPath(s, gp);
                Color cor = b.Mensagem.Cliente ? Color.FromArgb(217, 253, 211) : Color.White;
                using (System.Drawing.Drawing2D.GraphicsPath gp = ChatSuporte.CaminhoArredondado(b.Corpo, 16))
                using (Brush br = new SolidBrush(cor))
                {
                    g.FillPath(br, gp);
                    Point[] cauda = b.Mensagem.Cliente
                        ? new[] { new Point(b.Corpo.Right - 5, b.Corpo.Top + 5), new Point(b.Corpo.Right + 5, b.Corpo.Top + 3), new Point(b.Corpo.Right - 2, b.Corpo.Top + 15) }
                        : new[] { new Point(b.Corpo.Left + 5, b.Corpo.Top + 5), new Point(b.Corpo.Left - 5, b.Corpo.Top + 3), new Point(b.Corpo.Left + 2, b.Corpo.Top + 15) };
                    g.FillPolygon(br, cauda);
                }
                if (!b.Nome.IsEmpty) TextRenderer.DrawText(g, string.IsNullOrWhiteSpace(b.Mensagem.Remetente) ? "Suporte" : b.Mensagem.Remetente, _nome, b.Nome,
                    Color.FromArgb(0, 128, 105), TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                if (b.Imagem != null) g.DrawImage(b.Imagem, b.Foto);
                if (b.Texto.Height > 0) TextRenderer.DrawText(g, b.Mensagem.Texto, _texto, b.Texto,
                    Color.FromArgb(37, 49, 55), Formato);
                // The check mark is only shown on the client's own messages.
                string status = b.Mensagem.DataHora.ToString("HH:mm") + (b.Mensagem.Cliente ? "  ✓" : "");
                TextRenderer.DrawText(g, status, _hora, b.Rodape, Color.FromArgb(113, 132, 127),
                    TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Selection is reset on every press, and the first bubble containing the point wins. A
            // click on empty space clears it, so the copy menu item then does nothing.
            _selecionado = null;
            foreach (Balao b in _baloes) if (b.Corpo.Contains(e.Location)) { _selecionado = b; break; }
            if (e.Button == MouseButtons.Right && _selecionado != null) _menu.Show(this, e.Location);
            else if (e.Button == MouseButtons.Left && _selecionado != null && _selecionado.Foto.Contains(e.Location) && AbrirImagem != null)
                AbrirImagem(_selecionado.Imagem);
            if (PedirFoco != null) PedirFoco();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool imagem = false;
            // Bubbles without an image have an empty Foto, which never contains a point.
            foreach (Balao b in _baloes) if (b.Foto.Contains(e.Location)) { imagem = true; break; }
            Cursor = imagem ? Cursors.Hand : Cursors.Default;
        }

        protected override void Dispose(bool disposing)
        { if (disposing) { foreach (Balao b in _baloes) b.Dispose(); _baloes.Clear(); _menu.Dispose(); _texto.Dispose(); _nome.Dispose(); _hora.Dispose(); _vazioTitulo.Dispose(); } base.Dispose(disposing); }
    }
}
