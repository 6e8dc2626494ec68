/*
 * Button that paints itself flat, then clips itself to a rounded outline and draws a border along
 * it after the normal paint. The two color properties forward to BackColor and ForeColor and hold
 * no state of their own.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ServicosWin
{
    /// <summary>Flat button with a rounded outline (BorderRadius) and an optional border.</summary>
    public class RJButton : Button
    {
        public Color BackgroundColor { get { return BackColor; } set { BackColor = value; } }
        public Color TextColor { get { return ForeColor; } set { ForeColor = value; } }
        public Color BorderColor { get; set; } = Color.PaleVioletRed;
        public int BorderRadius { get; set; }
        public int BorderSize { get; set; }

        public RJButton()
        {
            FlatStyle = FlatStyle.Flat;
            // With the flat style's own border at 0, the only border seen is the one OnPaint
            // draws.
            FlatAppearance.BorderSize = 0;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // One pixel smaller than the client area, so the right and bottom edges of the outline
            // fall on visible pixels.
            Rectangle area = new Rectangle(0, 0, Width - 1, Height - 1);
            using (GraphicsPath contorno = Principal.ChatSuporte.CaminhoArredondado(area, BorderRadius))
            {
                // The Region is reassigned on every paint; with a radius of 0 it is left as it
                // was.
                if (BorderRadius > 0)
                    Region = new Region(contorno);
                if (BorderSize > 0)
                    using (Pen caneta = new Pen(BorderColor, BorderSize))
                    {
                        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                        e.Graphics.DrawPath(caneta, contorno);
                    }
            }
        }
    }
}
