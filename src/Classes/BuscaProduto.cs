using System;
using System.Data.SqlClient;

namespace Principal.Classes
{
    /// <summary>Product lookups shared by the product screens.</summary>
    public class BuscaProduto
    {
        /// <summary>
        /// Code of another product that already has this EAN (as its EAN row), or 0. With
        /// codigoProdutoExcluir, that product itself does not count.
        /// </summary>
        public int verificaEANExiste(string ean, string codigoProdutoExcluir)
        {
            if (ean == "")
                return 0;
            Conexao conn = new Conexao();
            try
            {
                SqlCommand comando = new SqlCommand("SELECT ISNULL(MAX(CodProduto), 0) FROM EAN WHERE EAN = @EAN" + (codigoProdutoExcluir != "" ? " AND CodProduto <> @CodProduto" : ""), conn.conectar());
                comando.Parameters.AddWithValue("@EAN", ean);
                comando.Parameters.AddWithValue("@CodProduto", codigoProdutoExcluir);
                return Convert.ToInt32(comando.ExecuteScalar());
            }
            finally
            {
                conn.desconectar();
            }
        }
    }
}
