using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Principal.Classes
{
    /// <summary>Pictures kept in the database (Produto.Imagem).</summary>
    public class EditaImagem
    {
        /// <summary>The picture as PNG bytes.</summary>
        public byte[] ImagemParaByte(Image imagem)
        {
            using (MemoryStream ms = new MemoryStream())
            using (Bitmap copia = new Bitmap(imagem))
            {
                copia.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
