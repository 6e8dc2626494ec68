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

        /// <summary>The NCM's description from table NCM, or "" when it is not there.</summary>
        public string buscaDescricaoNCM(string ncm)
        {
            Conexao conn = new Conexao();
            try
            {
                SqlCommand comando = new SqlCommand("SELECT Descricao FROM NCM WHERE NCM = @NCM", conn.conectar());
                comando.Parameters.AddWithValue("@NCM", ncm);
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
