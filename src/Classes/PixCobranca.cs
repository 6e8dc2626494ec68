/*
 * Declares the operations a PIX provider implements for an immediate charge (create, query by
 * txid, cancel) and the plain data classes passed through them. All three calls are asynchronous,
 * and cancel returns no result.
 */
using System.Threading.Tasks;

namespace Principal.Classes
{
    /// <summary>Immediate PIX charge ("cob") of a PSP.</summary>
    public interface IPixCobrancaProvider
    {
        Task<PixCobrancaResponseApi> CriarCobrancaImediata(PixCobrancaRequestApi request);
        Task<PixCobrancaResponseApi> ConsultarCobrancaImediata(string txId);
        Task CancelarCobrancaImediata(string txId);
    }

    /// <summary>A PSP's credentials, as kept in PIXCredenciais.</summary>
    public class PixCredenciaisApi
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public bool Producao { get; set; }
        public string ArquivoCRT { get; set; }
        public string ArquivoKEY { get; set; }
        public string ChavePix { get; set; }
    }

    public class PixCobrancaRequestApi
    {
        public string ChavePix { get; set; }
        /// <summary>Seconds.</summary>
        public int Expiracao { get; set; }
        /// <summary>
        /// Both request and response carry TxId, the same key that ConsultarCobrancaImediata and
        /// CancelarCobrancaImediata take.
        /// </summary>
        public string TxId { get; set; }
        /// <summary>"2,00", "1.234,50" or "1234.50".</summary>
        public string Valor { get; set; }
        public string SolicitacaoPagador { get; set; }
    }

    public class PixCobrancaResponseApi
    {
        public string TxId { get; set; }
        public string Status { get; set; }
        public string PixCopiaECola { get; set; }
        public int Revisao { get; set; }
        public string JsonOriginal { get; set; }
    }
}
