using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Principal.Classes
{
    /// <summary>
    /// Part of the fiscal documents service that the product screen uses: items of NF-e still
    /// pending (NotaFiscalC.Status = 'PENDENTE', not yet sent) are brought in line with the
    /// product's current fiscal data.
    /// </summary>
    public partial class DocumentosEletronicos
    {
        Conexao conn = new Conexao();

        public class listagemNota
        {
            public string numeroNota { get; set; }
        }

        /// <summary>Pending NF-e of the company that have the product among their items.</summary>
        public List<listagemNota> verificaProdutoPendenteNFE(string codProduto, int codEmp)
        {
            List<listagemNota> notas = new List<listagemNota>();
            try
            {
                SqlCommand comando = new SqlCommand("SELECT DISTINCT c.NumeroNota FROM NotaFiscalC c INNER JOIN NotaFiscalD d ON d.CodNotaFiscalC = c.Codigo " +
                    "WHERE d.CodProduto = @CodProduto AND c.CodEmp = @CodEmp AND c.Status = 'PENDENTE' AND c.ModeloNota = 'NFE'", conn.conectar());
                comando.Parameters.AddWithValue("@CodProduto", codProduto);
                comando.Parameters.AddWithValue("@CodEmp", codEmp);
                using (SqlDataReader dr = comando.ExecuteReader())
                    while (dr.Read())
                        notas.Add(new listagemNota { numeroNota = dr[0].ToString() });
            }
            finally
            {
                conn.desconectar();
            }
            return notas;
        }

        public bool atualizaNCMProdutosNotas(List<listagemNota> notas, string codProduto, int codEmp) => atualizaCampoProdutoNotas("NCM", notas, codProduto, codEmp);

        public bool atualizaCSTPisCofinsProdutosNotas(List<listagemNota> notas, string codProduto, int codEmp) => atualizaCampoProdutoNotas("CSTPisCofins", notas, codProduto, codEmp);

        /// <summary>The item's tax rule (CodTributacao) taken again from the product.</summary>
        public bool atualizaDadosFiscaisProdutoNota(List<listagemNota> notas, string codProduto, int codEmp) => atualizaCampoProdutoNotas("CodTributacao", notas, codProduto, codEmp);

        /// <summary>Copies the product's column to its items in those pending notes; false on failure.</summary>
        bool atualizaCampoProdutoNotas(string campo, List<listagemNota> notas, string codProduto, int codEmp)
        {
            try
            {
                foreach (listagemNota nota in notas)
                {
                    SqlCommand comando = new SqlCommand("UPDATE NotaFiscalD SET " + campo + " = (SELECT " + campo + " FROM Produto WHERE Codigo = @CodProduto) " +
                        "WHERE CodProduto = @CodProduto AND CodNotaFiscalC IN (SELECT Codigo FROM NotaFiscalC WHERE NumeroNota = @NumeroNota AND CodEmp = @CodEmp AND Status = 'PENDENTE' AND ModeloNota = 'NFE')", conn.conectar());
                    comando.Parameters.AddWithValue("@CodProduto", codProduto);
                    comando.Parameters.AddWithValue("@NumeroNota", nota.numeroNota);
                    comando.Parameters.AddWithValue("@CodEmp", codEmp);
                    comando.ExecuteNonQuery();
                }
                return true;
            }
            catch (SqlException)
            {
                return false;
            }
            finally
            {
                conn.desconectar();
            }
        }
    }
}
