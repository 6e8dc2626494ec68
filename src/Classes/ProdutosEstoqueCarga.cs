/*
 * Property-only shape linking product and company codes to a stock value held as text.
 */
namespace Principal.Classes
{
    public class produtosEstoqueCarga
    {
        public string codigo { get; set; }
        public string codProduto { get; set; }
        public string codEmp { get; set; }
        public string estoqueAtual { get; set; }
    }
}
