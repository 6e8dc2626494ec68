using System;
using System.Collections.Generic;

namespace Principal.Aplicacoes
{
    public class DadosPagamentoCliente
    {
        // Valor da Mensalidade
        public decimal ValorMensalidade { get; set; }

        // Dia de Vencimento dos boletos futuros
        public int DiaVencimento { get; set; }

        // Lista de Boletos/Valores em Aberto
        public List<PagamentoObvaNo> ValoresEmAberto { get; set; }

        // Lista de Pagamentos/Valores já Pagos
        public List<PagamentoObvaNo> PagamentosRealizados { get; set; }

        /// <summary>
        /// Both lists start empty rather than null, so callers can add to or enumerate a freshly
        /// created instance without a null check. A setter can still replace either list with null.
        /// </summary>
        public DadosPagamentoCliente()
        {
            ValoresEmAberto = new List<PagamentoObvaNo>();
            PagamentosRealizados = new List<PagamentoObvaNo>();
        }
    }

    public class PagamentoObvaNo
    {
        public int Id { get; set; } // ID no banco ou Sequência
        public DateTime DataVencimento { get; set; }
        public decimal Valor { get; set; }
        /// <summary>
        /// Pago is stored separately from DataPagamento, so nothing in this class keeps the two in
        /// agreement.
        /// </summary>
        public DateTime? DataPagamento { get; set; } // Nulo se ainda não pago
        public bool Pago { get; set; }
        public string CodigoPix { get; set; }
    }
    // Classe para retorno estruturado do PIX
    public class PixResponse
    {
        public string CodigoPix { get; set; }      // A string "Copia e Cola"
        public string QrCodeBase64 { get; set; }   // A imagem QR Code (Base64)
        /// <summary>
        /// Holds a local date and time with no time zone stored.
        /// </summary>
        public DateTime DataExpiracao { get; set; } // Para exibir validade
    }
}
