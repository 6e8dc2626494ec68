using System;
using System.Data.SqlClient;

namespace Principal
{
    /// <summary>Checks whether a value is already in use in a table.</summary>
    public class VericaRegistro
    {
        /// <summary>
        /// True when a row of tabela has campo = valor; with codigoExcluir, that row itself
        /// (Codigo = codigoExcluir) does not count.
        /// </summary>
        public bool buscaRegistro(string campo, string tabela, string valor, string codigoExcluir)
        {
            Conexao conn = new Conexao();
            try
            {
                SqlCommand comando = new SqlCommand("SELECT COUNT(*) FROM " + tabela + " WHERE " + campo + " = @Valor" + (codigoExcluir != "" ? " AND Codigo <> @Codigo" : ""), conn.conectar());
                comando.Parameters.AddWithValue("@Valor", valor);
                comando.Parameters.AddWithValue("@Codigo", codigoExcluir);
                return Convert.ToInt32(comando.ExecuteScalar()) > 0;
            }
            finally
            {
                conn.desconectar();
            }
        }
    }
}
