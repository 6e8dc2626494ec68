using System;
using System.Data.SqlClient;
using Principal.Classes;

namespace Principal.Tests
{
    /// <summary>Test data in the stand-in's database; values are the parameters @p0, @p1, ...</summary>
    static class Banco
    {
        public static object Valor(string sql, params object[] valores)
        {
            using (SqlConnection conexao = new ConexaoNova().Abrir())
            using (var comando = new SqlCommand(sql, conexao))
            {
                for (int i = 0; i < valores.Length; i++) comando.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
                object valor = comando.ExecuteScalar();
                return valor is DBNull ? null : valor;
            }
        }

        /// <summary>Runs an INSERT into a table with an identity and returns the new code.</summary>
        public static int Inserir(string sql, params object[] valores) => Convert.ToInt32(Valor(sql + "; SELECT SCOPE_IDENTITY()", valores));
    }
}
