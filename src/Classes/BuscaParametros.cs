using System.Data.SqlClient;

namespace Principal
{
    /// <summary>System-wide parameters (table Parametros), each a named text value.</summary>
    public class BuscaParametros
    {
        /// <summary>The parameter's value, or "" when it is not set. Uses a connection of its own.</summary>
        public string buscaParamentrosString(string nome)
        {
            Conexao conn = new Conexao();
            try
            {
                SqlCommand comando = new SqlCommand("SELECT Valor FROM Parametros WHERE Nome = @Nome", conn.conectar());
                comando.Parameters.AddWithValue("@Nome", nome);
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
