using System.Data.SqlClient;

namespace Principal
{
    /// <summary>Per-company parameters (table ParametroDinamico), grouped by screen or area.</summary>
    public class BuscaParametroDinamico
    {
        /// <summary>
        /// The parameter's value for the company; a parameter not there yet is created with
        /// valorPadrao, which is returned.
        /// </summary>
        public string buscaParametroDinamico(string nome, int codEmpresa, string grupo, string descricao, string valorPadrao)
        {
            Conexao conn = new Conexao();
            try
            {
                SqlCommand comando = new SqlCommand(
                    "IF NOT EXISTS (SELECT 1 FROM ParametroDinamico WHERE Nome = @Nome AND CodEmp = @CodEmp) " +
                    "INSERT INTO ParametroDinamico (Nome, CodEmp, Grupo, Descricao, Valor) VALUES (@Nome, @CodEmp, @Grupo, @Descricao, @Valor); " +
                    "SELECT Valor FROM ParametroDinamico WHERE Nome = @Nome AND CodEmp = @CodEmp", conn.conectar());
                comando.Parameters.AddWithValue("@Nome", nome);
                comando.Parameters.AddWithValue("@CodEmp", codEmpresa);
                comando.Parameters.AddWithValue("@Grupo", grupo);
                comando.Parameters.AddWithValue("@Descricao", descricao);
                comando.Parameters.AddWithValue("@Valor", valorPadrao);
                return comando.ExecuteScalar().ToString();
            }
            finally
            {
                conn.desconectar();
            }
        }
    }
}
