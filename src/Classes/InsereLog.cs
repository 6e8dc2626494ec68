/*
 * Writes one audit row to Log per call. The user comes from parametros.usuario and the time from
 * the database server's GETDATE().
 */
using System.Data.SqlClient;

namespace Principal.Variaveis
{
    /// <summary>Audit trail: one row in Log per action, with the user and time.</summary>
    public class InsereLog
    {
        public void insereLog(string registro, string tela, string acao, string detalhe)
        {
            // A new Conexao is used per call and closed in the finally even when the insert
            // throws; the exception still reaches the caller.
            Conexao conn = new Conexao();
            try
            {
                SqlCommand comando = new SqlCommand("INSERT INTO Log (Registro, Tela, Acao, Detalhe, Usuario, DataHora) VALUES (@Registro, @Tela, @Acao, @Detalhe, @Usuario, GETDATE())", conn.conectar());
                comando.Parameters.AddWithValue("@Registro", registro);
                comando.Parameters.AddWithValue("@Tela", tela);
                comando.Parameters.AddWithValue("@Acao", acao);
                comando.Parameters.AddWithValue("@Detalhe", detalhe);
                // The user is read at call time, so rows carry whoever is in parametros.usuario
                // when the action is logged.
                comando.Parameters.AddWithValue("@Usuario", parametros.usuario);
                comando.ExecuteNonQuery();
            }
            finally
            {
                conn.desconectar();
            }
        }
    }
}
