/*
 * Plain property containers for products and complements, with no logic; codes, quantities and
 * prices are strings, while the section code is an integer.
 */
namespace Principal.Classes
{
    public class produtosCarga
    {
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string quantidadeEmbalagem { get; set; }
        /// <summary>
        /// Unlike every other code here, the section code is an int.
        /// </summary>
        public int codSecao { get; set; }
        public string unidade { get; set; }
        public string descricaoConsumer { get; set; }
    }

    public class complementosCarga
    {
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string precoUnitario { get; set; }
        public int codSecao { get; set; }
    }
}
