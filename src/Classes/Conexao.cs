using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Principal
{
    /// <summary>
    /// One connection per instance: conectar() opens it when closed and always returns the same
    /// instance; desconectar() closes it. The connection string comes from App.config.
    /// </summary>
    public class Conexao
    {
        SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Principal"].ConnectionString);

        public SqlConnection conectar()
        {
            if (con.State == ConnectionState.Closed)
                con.Open();
            return con;
        }

        public void desconectar()
        {
            if (con.State != ConnectionState.Closed)
                con.Close();
        }
    }
}

namespace Principal.Classes
{
    /// <summary>A new open connection for each call; the caller disposes it.</summary>
    public class ConexaoNova
    {
        public SqlConnection Abrir()
        {
            SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Principal"].ConnectionString);
            con.Open();
            return con;
        }
    }
}
