/*
 * Declares the shared PDF font and the private data shapes this form works with: a per-item record
 * mixing text and decimal values, two small product records, and a four-state result enum.
 */
using System.Net.Mail;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Data.SqlClient;
using iTextSharp.text.pdf;
using iTextSharp.text;
using OfficeOpenXml;

namespace Principal
{
    public partial class EntradaMercadoria : Form
    {

        /// <summary>
        /// Static, so it is created once for the class and shared by every form instance; CP1252
        /// covers Western accented characters, and NOT_EMBEDDED leaves the standard Helvetica font
        /// out of generated PDFs.
        /// </summary>
        private static BaseFont fonteBase = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
        /// <summary>
        /// Most values are kept as strings, while base and tax amounts and item count are decimals.
        /// </summary>
        private sealed class ItemEntradaXml
        {
            public string CustoNota { get; set; }
            public string QuantidadeNota { get; set; }
            public string DescontoNota { get; set; }
            public string UnidadeNota { get; set; }
            public string NomeProdutoNota { get; set; }
            public string CodigoProdutoNota { get; set; }
            public string CodigoBarraNota { get; set; }
            public string NcmNota { get; set; }
            public string CodigoFornecedor { get; set; }
            public string NomeFornecedor { get; set; }
            public string OutrasDespesasItem { get; set; }
            public string Cfop { get; set; }
            public string IcmsStNota { get; set; }
            public decimal QuantidadeItensNota { get; set; }
            public string NcmXml { get; set; }
            public string IpiNota { get; set; }
            public string OutrasDespesasNota { get; set; }
            public string IcmsStItem { get; set; }
            public string IpiItem { get; set; }
            public decimal BaseIpi { get; set; }
            public decimal ValorIpi { get; set; }
            public decimal BaseIcms { get; set; }
            public decimal ValorIcms { get; set; }
            public string Cst { get; set; }
            public string TotalProduto { get; set; }
            public string FundoCombatePobreza { get; set; }
            /// <summary>
            /// Both flags start false until code sets them.
            /// </summary>
            public bool FoiAdiado { get; set; }
            public bool IgnorarBuscaPorEan { get; set; }
        }

        private class produtosEntrada
        {
            public string CodProduto { get; set; }
            public string Descricao { get; set; }
        }

        private class produtosExcluir
        {
            public string codigoProduto { get; set; }
            /// <summary>
            /// Decimal, so fractional quantities are allowed.
            /// </summary>
            public decimal quantidade { get; set; }
        }

        /// <summary>
        /// Concluido has underlying value zero, so an unassigned variable of this type reads as
        /// Concluido.
        /// </summary>
        private enum ResultadoProcessamentoProduto
        {
            Concluido,
            Adiado,
            Revincular,
            Cancelado
        }
    }
}
