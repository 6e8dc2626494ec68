using System.Data.SqlClient;

namespace Principal
{
    /// <summary>Reads one column of a row found by its Codigo, on a connection of its own.</summary>
    public class BuscaCampoTabela
    {
        /// <summary>The column's text, or "" when the code is empty or no row has it.</summary>
        public string buscaCampoTabela(string campo, string tabela, string codigo)
        {
            if (codigo == "")
                return "";
            Conexao conn = new Conexao();
            try
            {
                SqlCommand comando = new SqlCommand("SELECT " + campo + " FROM " + tabela + " WHERE Codigo = @Codigo", conn.conectar());
                comando.Parameters.AddWithValue("@Codigo", codigo);
                object valor = comando.ExecuteScalar();
                return valor == null ? "" : valor.ToString();
            }
            finally
            {
                conn.desconectar();
            }
        }
    }
}
