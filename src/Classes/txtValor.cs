using System.Windows.Forms;

namespace Principal
{
    /// <summary>Value box (pt-BR text such as "1.234,50"): digits, separators and sign only.</summary>
    public class txtValor : TextBox
    {
        public txtValor()
        {
            TextAlign = HorizontalAlignment.Right;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != ',' && e.KeyChar != '.' && e.KeyChar != '-')
                e.Handled = true;
            base.OnKeyPress(e);
        }
    }
}
