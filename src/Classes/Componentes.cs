using System.Collections.Generic;
using System.Data.SqlClient;

namespace Principal.Classes
{
    /// <summary>
    /// Composed products (kits, recipes): table ProdutoComponente holds each base product's
    /// components and their quantities.
    /// </summary>
    public class Componentes
    {
        Conexao conn = new Conexao();

        public class produtosComponente
        {
            public string codigoProdutoBase { get; set; }
        }

        /// <summary>The base products that use codProduto as a component.</summary>
        public List<produtosComponente> verificaProdutoComponente(string codProduto)
        {
            List<produtosComponente> bases = new List<produtosComponente>();
            try
            {
                SqlCommand comando = new SqlCommand("SELECT DISTINCT CodProdutoBase FROM ProdutoComponente WHERE CodProduto = @CodProduto", conn.conectar());
                comando.Parameters.AddWithValue("@CodProduto", codProduto);
                using (SqlDataReader dr = comando.ExecuteReader())
                    while (dr.Read())
                        bases.Add(new produtosComponente { codigoProdutoBase = dr[0].ToString() });
            }
            finally
            {
                conn.desconectar();
            }
            return bases;
        }

        /// <summary>
        /// Recomputes the base product's cost in every company as the sum of its components' costs
        /// times their quantities; custo is the component cost just changed, already in
        /// ProdutoPreco.
        /// </summary>
        public bool atualizaCustoProdutoComponentes(string codigoProdutoBase, decimal custo)
        {
            try
            {
                SqlCommand comando = new SqlCommand(
                    "UPDATE ProdutoPreco SET PrecoCusto = (SELECT ISNULL(SUM(c.Quantidade * p.PrecoCusto), 0) FROM ProdutoComponente c " +
                    "INNER JOIN ProdutoPreco p ON p.CodProduto = c.CodProduto AND p.CodEmp = ProdutoPreco.CodEmp WHERE c.CodProdutoBase = @CodProdutoBase) " +
                    "WHERE CodProduto = @CodProdutoBase", conn.conectar());
                comando.Parameters.AddWithValue("@CodProdutoBase", codigoProdutoBase);
                return comando.ExecuteNonQuery() > 0;
            }
            finally
            {
                conn.desconectar();
            }
        }
    }
}
