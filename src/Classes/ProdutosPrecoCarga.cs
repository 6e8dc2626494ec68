/*
 * Property-only shape holding three prices for one product and company code pair, all kept as
 * strings.
 */
namespace Principal.Classes
{
    public class produtosPrecoCarga
    {
        public string codigo { get; set; }
        public string codProduto { get; set; }
        public string codEmp { get; set; }
        public string precoCusto { get; set; }
        public string precoVenda { get; set; }
        public string precoPrazo { get; set; }
    }
}
