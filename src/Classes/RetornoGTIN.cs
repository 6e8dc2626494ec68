/*
 * Plain data holder with four settable string properties: NCM, CEST, a description for NCM and a
 * product description.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace Principal.Classes
{
    public class RetornoGTIN
    {
        public string NCM { get; set; }
        public string CEST { get; set; }
        public string DescricaoNCM { get; set; }
        public string DescricaoProduto { get; set; }
    }
}
