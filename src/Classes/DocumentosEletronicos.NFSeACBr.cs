/*
 * Cancels an NFS-e by sending a cancellation event, fetches its DANFSe PDF from the web service,
 * and uses the ACBr library to print, render or e-mail an authorized NFS-e; it also records signed
 * NFC-e attempts. Cancelling and fetching the PDF open an operation in NFSeRepositorio before
 * calling the service, and a finally block closes it with the resulting status and return text.
 * The ACBr actions all go through NFSeAcbrExecutar, which holds one static lock while it reloads
 * and checks the authorized note and reads the company row. Each run gets its own temporary
 * folder, configures a fresh ACBrNFSe instance, loads the saved XML, runs the action and then
 * deletes the folder. The instance fields hold totals and issuer, payment and e-mail data that
 * stay set on an instance between calls.
 */
using ACBrLib.Core.Config;
using ACBrLib.Core.DFe;
using ACBrLib.Core.Mail;
using ACBrLib.Core.NFSe;
using ACBrLib.Mail;
using ACBrLib.NFSe;
using BarcodeLib;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.Toolkit.Uwp.Notifications;
using Newtonsoft.Json;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;
using System.Xml.Linq;
using Unimake.Business.DFe.Servicos;
using Unimake.Business.DFe.Servicos.NFSe;
using Unimake.Business.DFe.Utility;
using Unimake.Exceptions;
using Configuracao = Unimake.Business.DFe.Servicos.Configuracao;

namespace Principal.Classes
{
    public partial class DocumentosEletronicos
    {
        Conexao conn = new Conexao();
        SqlCommand comando = new SqlCommand();
        /// <summary>
        /// These running totals are instance fields, so reusing one DocumentosEletronicos object
        /// carries their earlier values into later calls unless something resets them.
        /// </summary>
        double totalBaseICMSNFCE = 0.0;
        double totalValorICMSNFCE = 0.0;
        double vIbsUfTotal = 0.0;
        double vIbsMunTotal = 0.0;
        double vCbsTotal = 0.0;

        List<InconsistenciaNFE> inconsistenciaNFE = new List<InconsistenciaNFE>();

        BuscaParametroDinamico pd = new BuscaParametroDinamico();
        BuscaParametros parametro = new BuscaParametros();

        string razaoemitente = "";
        string fantasiaemitente = "";
        string cnpjemitentenfce = "";
        string ieemitentenfce = "";
        string regimeemitente = "";
        string enderecoemitente = "";
        string telefoneemitente = "";
        string ambienteMDFe = "";
        string numeroenderecoemitente = "";
        string ibgeemitente = "";
        string cepemitente = "";
        string bairroemitente = "";
        string cnaemitente = "";
        string ambienteemitente = "";
        string versaoxmlsat = "";
        string cnpjsoftwarehouse = "";
        string assinaturasoftwarehouse = "";
        string cnpjemitentesat = "";
        string ieemitentesat = "";
        string serieNF = "";
        string ufemitente = "";
        string dataHoraVenda = "";
        string trocoVenda = "";
        string serieNFCe = "";
        string terminal = "";
        decimal totaltributacaonacional = 0;
        decimal totaltributacaoestadual = 0;
        decimal tributacaototalnota = 0;
        string statusfiscal = "";
        decimal totalQuatidadeProdutoNotaMono = 0;
        decimal totalTributacaEstadualNF = 0;
        decimal totalTributacaoNacionalNF = 0;

        double valorBaseCalculoIBSCBSTotal = 0.0;

        /// <summary>
        /// The invariant culture formats and parses decimals with a dot whatever the machine
        /// locale, so 1234.5 becomes "1234.5" and not "1234,5".
        /// </summary>
        CultureInfo CI = CultureInfo.InvariantCulture;

        ConsultaTributacaoProduto tributacao = new ConsultaTributacaoProduto();

        /// <summary>
        /// Both paths are built from the current working directory and not the executable's folder,
        /// so starting the program from another directory makes it look for the INI files there.
        /// </summary>
        IniFile ini = new IniFile(System.Environment.CurrentDirectory + "\\" + @"Parametros.ini");
        IniFile iniACBRLib = new IniFile(System.Environment.CurrentDirectory + "\\" + @"ACBRLib.ini");


        List<Produtos> listaProdutos = new List<Produtos>();
        List<Pagamento> listaPagamento = new List<Pagamento>();
        List<pagamentoNF> listaPagamentoNF = new List<pagamentoNF>();
        List<chaveReferencia> listaChaveReferenciaNF = new List<chaveReferencia>();
        List<produtosNF> listaProdutosNF = new List<produtosNF>();

        int codigocliente = 0;
        string nomecliente = "";
        string valorvenda = "";
        string subtotal = "";
        string desconto = "";
        string acrescimo = "";
        bool japossuinota = false;
        decimal totalPIS = 0;
        decimal totalCOFINS = 0;


        string emailDANFE = "";
        string SMTPDanfe = "";
        string portaEmail = "";
        string SSLEmail = "";
        string TSLEmail = "";
        string usuarioEmail = "";
        string senhaEmail = "";
        string assuntoEmail = "";
        string mensagemEmail = "";
        string nomeEmail = "";



        BuscaParametrosEmpresa parametroempresa = new BuscaParametrosEmpresa();

        decimal totalBaseICMS = 0;
        decimal totalValorICMS = 0;
        decimal totalBaseICMSST = 0;
        decimal totalValorICMSST = 0;
        decimal totalProdutos = 0;
        string naturezaOperacao = "";
        /// <summary>
        /// Rounds halves away from zero and not to even, so 0.125 becomes 0.13 and -0.125 becomes
        /// -0.13, where the default banker's rounding would give 0.12.
        /// </summary>
        internal static double ArredondaDuasCasas(double v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

        /// <summary>
        /// One NF-e item, with its money and rate values as decimals, unlike Produtos, which keeps
        /// the same kind of data as strings.
        /// </summary>
        public class produtosNF
        {
            public int codigoNotaFiscalD { get; set; }
            public string codigoProduto { get; set; }
            public string nomeProduto { get; set; }
            public decimal quantidade { get; set; }
            public decimal precoUnitario { get; set; }
            public decimal precoTotal { get; set; }
            public string csosn { get; set; }
            public decimal ICMS { get; set; }
            public decimal ICMSST { get; set; }
            public string CSTPisCofins { get; set; }
            public decimal IPI { get; set; }
            public string NCM { get; set; }
            public string CFOP { get; set; }
            public string descricaoCFOP { get; set; }
            public string unidade { get; set; }
            public decimal redICMS { get; set; }
            public decimal redICMSST { get; set; }
            public decimal IVA { get; set; }
            public string CSTIPI { get; set; }
            public decimal baseICMS { get; set; }
            public decimal valorICMS { get; set; }
            public decimal baseICMSST { get; set; }
            public decimal valorICMSST { get; set; }
            public decimal baseIPI { get; set; }
            public string CEST { get; set; }
            public string EAN { get; set; }
            public decimal percIPIDevolvido { get; set; }
            public decimal valorIPIDevolvido { get; set; }
            public string codigoProdutoANP { get; set; }
            public string descricaoProdutoANP { get; set; }
            public decimal valorIPI { get; set; }
            public string origemCST { get; set; }
            public string codCSTIBSCBS { get; set; }
            public string codClassificacaoTributaria { get; set; }
            public decimal aliquotaDiferido { get; set; }
        }

        private class notasFiscaisMDFE
        {
            public string ibge { get; set; }
            public string cidade { get; set; }
        }
        
        public class chaveReferencia
        {
            public string chave { get; set; }
        }

        
        /// <summary>
        /// Every value here is a string, so the code that fills it must format amounts and dates as
        /// the receiver expects.
        /// </summary>
        public class pagamentoNF
        {
            public string meioPagamento { get; set; }
            public string indicadorPagamento { get; set; }
            public string valorPagamento { get; set; }
            public string dataVencimento { get; set; }
        }

        /// <summary>
        /// Holds amount and change as decimals, where Pagamento holds the same kind of data as
        /// strings.
        /// </summary>
        public class PagTemp
        {
            public string TipoPagamento { get; set; } 
            public decimal Valor  { get; set; } 
            public decimal Troco { get; set; } 
            public string DebitoCredito  { get; set; } 
            public string CodCliente  { get; set; } 
            public string NSUHost  { get; set; } 
            public string NSUPos  { get; set; } 
            public string Bandeira  { get; set; }
        }

        
        public class Pagamento
        {
            public string formaPagamento { get; set; }

            public string valorPagamento { get; set; }

            public string codigoPagamentoSAT { get; set; }

            public string creditoDebito { get; set; }

            public string codigoCliente { get; set; }

            public string troco { get; set; }

            public string nsuHost { get; set; }

            public string nsuTef { get; set; }

            public string bandeira { get; set; }

        }

        public class Produtos
        {
            public int codigoNotaFiscalD { get; set; }
            public string codigoProduto { get; set; }
            public string descricaoProduto { get; set; }
            public string unidadeProduto { get; set; }
            public string precoUnitarioProduto { get; set; }
            public string precoTotalProduto { get; set; }
            public string quantidadeProduto { get; set; }
            public string descontoProduto { get; set; }
            
            public string acrescimoProduto { get; set; }


        }

        public class listagemNota
        {
            public string numeroNota { get; set; }
        }

        /// <summary>
        /// The property names, underscores included, match the keys of the NCM JSON list, so a
        /// name-based JSON deserializer can fill them without attributes.
        /// </summary>
        public class Nomenclatura
        {
            public string Codigo { get; set; }
            public string Descricao { get; set; }
            public string Data_Inicio { get; set; }
            public string Data_Fim { get; set; }
            public string Tipo_Ato { get; set; }
            public string Numero_Ato { get; set; }
            public string Ano_Ato { get; set; }
        }

        public class Root
        {
            public string Data_Ultima_Atualizacao_NCM { get; set; }
            public string Ato { get; set; }
            public List<Nomenclatura> Nomenclaturas { get; set; }
        }

        public class produtosVendaD
        {
            public string codigoProduto { get; set; }
            public string nomeProduto { get; set; }
            public string quantidade { get; set; }
            public string precoVenda { get; set; }
            public string unidade { get; set; }
            public string iten { get; set; }
            public string precoTotal { get; set; }
            public string descontoTotal { get; set; }
            public string ean { get; set; }
        }

        public class formaPagamentoVenda
        {
            public string pgto { get; set; }
            public string valor { get; set; }
            public string vencimento { get; set; }
            public string tipoCartao { get; set; }
        }

        /// <summary>
        /// Checks the reason and the justification before touching the database, returns a note
        /// already cancelled unchanged, and otherwise builds and signs nothing itself: it hands the
        /// event XML to CancelarNfse. The final status depends on the return: a confirmed
        /// cancellation gives CANCELADA, an error return or a local validation failure gives
        /// ENVIADA, and anything else leaves CANCELANDO. The method returns the reloaded note, not
        /// d, so the caller sees what Concluir saved.
        /// </summary>
        public NFSeDocumento cancelarNFSe(int codigoEmpresa, int codigoNFSe,
            string motivoCodigo, string justificativa)
        {
            // Only the reason codes "1", "2" and "9" are accepted, and any other value, null
            // included, throws here.
            if (motivoCodigo != "1" && motivoCodigo != "2" && motivoCodigo != "9")
                throw new InvalidOperationException("Código do motivo inválido.");
            // Length is measured after trimming, so 14 characters with spaces around them are
            // still rejected, and the trimmed text is what goes into xMotivo.
            if (String.IsNullOrWhiteSpace(justificativa)
                || justificativa.Trim().Length < 15
                || justificativa.Trim().Length > 255)
                throw new InvalidOperationException(
                    "A justificativa deve ter entre 15 e 255 caracteres.");

            NFSeRepositorio repo = new NFSeRepositorio();
            NFSeDocumento d = repo.Carregar(codigoEmpresa, codigoNFSe);
            // A cancelled note is final and is returned without cancelling again.
            if (d.Status == "CANCELADA") return d;
            // The event identifies the note only by its key, so a note that was never authorized
            // cannot be cancelled.
            if (String.IsNullOrWhiteSpace(d.Chave))
                throw new InvalidOperationException(
                    "A nota não tem chave autorizada.");
            XNamespace ns = "http://www.sped.fazenda.gov.br/nfse";
            String evento = new XElement(ns + "pedRegEvento",
                new XAttribute("versao", "1.01"),
                new XElement(ns + "infPedReg",
                    new XAttribute("Id", "PRE" + d.Chave + "101101"),
                    new XElement(ns + "tpAmb", d.Ambiente),
                    new XElement(ns + "verAplic", "PrincipalNFSe1.0"),
                    new XElement(ns + "dhEvento",
                        NFSeUtil.AgoraBrasil().ToString("yyyy-MM-ddTHH:mm:sszzz")),
                    new XElement(ns + "CNPJAutor", d.Prestador.Documento),
                    new XElement(ns + "chNFSe", d.Chave),
                    new XElement(ns + "e101101",
                        new XElement(ns + "xDesc", "Cancelamento de NFS-e"),
                        new XElement(ns + "cMotivo", motivoCodigo),
                        new XElement(ns + "xMotivo", justificativa.Trim()))))
                .ToString();
            // XElement.ToString leaves out the XML declaration, so it is added here, and this same
            // string is both recorded with the operation and sent.
            evento = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + evento;
            Configuracao cfg = NFSeConfiguracao(d, Servico.NFSeCancelarNfse);
            // The operation is opened before the service call, so the finally block can close it
            // whatever happens to the call.
            Guid operacao = repo.IniciarOperacao(codigoEmpresa, codigoNFSe,
                "CANCELAR", evento, d.Versao);
            String xmlRet = "";
            // CANCELANDO is the default and stays when the return neither confirms the
            // cancellation nor reports an error, and also when an unexpected exception occurs.
            String status = "CANCELANDO";
            String xmlNFSe = null;
            try
            {
                using (CancelarNfse wsCancelar = new CancelarNfse(
                    NFSeXmlDocument(evento), cfg)) {
                wsCancelar.Executar();
                xmlRet = wsCancelar.RetornoWSString;
                // The raw return is recorded before it is read, so it is kept even if reading it
                // fails.
                repo.RegistrarRetorno(d.Codigo, operacao, xmlRet);
                if (NFSeCancelamentoConfirmado(xmlRet, d.Chave))
                {
                    status = "CANCELADA";
                    // On confirmation the service return itself is what gets passed to Concluir as
                    // the note's XML.
                    xmlNFSe = xmlRet;
                }
                else if (NFSeTemErro(xmlRet))
                    status = "ENVIADA";
                }
            }
            catch (ValidarXMLException ex)
            {
                // A local validation failure falls back to ENVIADA, the authorized status this
                // method started from.
                status = "ENVIADA";
                xmlRet += "\nFalha local de validação do cancelamento: " + ex.Message;
            }
            catch (Exception ex)
            {
                // Other exceptions are not rethrown: the message is added to the saved return text
                // and the status stays CANCELANDO, so the caller learns of it only from the
                // reloaded note.
                xmlRet += "\n" + ex.Message;
            }
            finally
            {
                // Runs on every path after the operation was opened and saves the status, the
                // return text and, only on confirmation, the returned XML.
                repo.Concluir(codigoEmpresa, codigoNFSe, operacao, status, xmlRet,
                    null, null, null, xmlNFSe, null);
            }
            return repo.Carregar(codigoEmpresa, codigoNFSe);
        }
        
        /// <summary>
        /// Serves a PDF saved earlier for this note if there is one; otherwise it asks the service
        /// for it, checks the reply and passes the bytes to Concluir. Only notes in ENVIADA status
        /// are allowed, which also rules out a note whose cancellation is pending (CANCELANDO).
        /// </summary>
        public byte[] obterPdfNFSe(int codigoEmpresa, int codigoNFSe)
        {
            NFSeRepositorio repo = new NFSeRepositorio();
            NFSeDocumento d = repo.Carregar(codigoEmpresa, codigoNFSe);
            if (d.Status != "ENVIADA")
                throw new InvalidOperationException(
                    "O DANFSe só está disponível aqui para uma nota autorizada e sem cancelamento pendente.");

            byte[] pdf = repo.Pdf(codigoEmpresa, codigoNFSe);
            // A null or empty saved PDF counts as absent and leads to a service query.
            if (pdf != null && pdf.Length > 0)
                return pdf;

            Configuracao cfg = NFSeConfiguracao(d, Servico.NFSeConsultarPDF);
            // The query names the note by "NFS" followed by its key, in the infNFSe element of an
            // NFSe request.
            String consulta = NFSeConsulta("NFSe", "infNFSe", "NFS" + d.Chave);
            Guid operacao = repo.IniciarOperacao(codigoEmpresa, codigoNFSe,
                "PDF", consulta, d.Versao);
            String xml = "";
            byte[] arquivoPdf = null;
            try
            {
                using (ConsultarNfsePDF ws = new ConsultarNfsePDF(
                    NFSeXmlDocument(consulta), cfg)) {
                ws.Executar();
                xml = ws.RetornoWSString;
                // The Base64Pdf element is found by local name on any descendant, so its namespace
                // and depth in the reply do not matter.
                XElement retornoPdf = NFSeUtil.LerXml(xml).Descendants()
                    .FirstOrDefault(e => e.Name.LocalName == "Base64Pdf");
                if (retornoPdf == null)
                    throw new InvalidOperationException(
                        "O serviço não retornou Base64Pdf. " + NFSeErroTexto(xml));
                // Malformed Base64 throws FormatException, which the catch below records and
                // rethrows like the other failures.
                byte[] bytes = Convert.FromBase64String(retornoPdf.Value);
                // Every PDF file starts with the five ASCII bytes "%PDF-", so a reply shorter than
                // that or with another header is rejected.
                if (bytes.Length < 5
                    || Encoding.ASCII.GetString(bytes, 0, 5) != "%PDF-")
                    throw new InvalidOperationException(
                        "O arquivo retornado não é um PDF.");
                arquivoPdf = bytes;
                }
            }
            catch (Exception ex)
            {
                xml += "\n" + ex.Message;
                // A bare throw keeps the original stack trace, and the finally block still records
                // the reply and the error text first.
                throw;
            }
            finally
            {
                // The note's status is passed back unchanged; arquivoPdf is still null if anything
                // failed, so no PDF is handed over then.
                repo.Concluir(codigoEmpresa, codigoNFSe, operacao, d.Status,
                    xml, null, null, null, null, arquivoPdf);
            }
            return arquivoPdf;
        }

        /// <summary>
        /// Static, so one client is shared by every instance in the process.
        /// </summary>
        private static readonly System.Net.Http.HttpClient clienteConexao = CriarClienteConexao();
        /// <summary>
        /// Static lock object, so only one ACBr operation runs at a time in the whole process,
        /// whichever instance starts it.
        /// </summary>
        private static readonly object NFSeAcbrSincronizacao = new object();

        private static NFSeDocumento NFSeAcbrCarregarAutorizada(int empresa,
            int codigo)
        {
            NFSeDocumento d = new NFSeRepositorio().Carregar(empresa, codigo);
            NFSeAcbrConferirDocumento(d);
            return d;
        }

        /// <summary>
        /// Besides the ENVIADA status and a saved XML, the key and number are read again from the
        /// XML and compared ordinally with the saved ones, so a saved number "123" against "0123"
        /// in the XML is rejected.
        /// </summary>
        private static void NFSeAcbrConferirDocumento(NFSeDocumento d)
        {
            if (d == null || d.Status != "ENVIADA"
                || String.IsNullOrWhiteSpace(d.XmlNFSe))
                throw new InvalidOperationException(
                    "Esta operação exige uma NFS-e autorizada, com o XML salvo.");
            String chave;
            String numero;
            NFSeConferirAutorizada(d, d.XmlNFSe, out chave, out numero);
            if (!String.Equals(chave, d.Chave, StringComparison.Ordinal)
                || !String.Equals(numero, d.NumeroNFSe, StringComparison.Ordinal))
                throw new InvalidOperationException(
                    "A chave ou o número salvo não corresponde ao XML autorizado.");
        }

        /// <summary>
        /// Exactly one company row must match, and the connection is closed in the finally block
        /// even when the query or the count check throws.
        /// </summary>
        private static System.Data.DataRow NFSeAcbrLerEmpresa(int codigoEmpresa)
        {
            Conexao conexao = new Conexao();
            try
            {
                using (SqlCommand cmd = new SqlCommand(@"
SELECT Fantasia, Logo, EmailDANFE, SMTPEmail, PortaEmail, SSLEmail, TSLEmail,
       UsuarioEmail, SenhaEmail, AssuntoEmail, MensagemEmail, NomeEmail
FROM dbo.Empresa WHERE Codigo = @Codigo;", conexao.conectar()))
                {
                    cmd.Parameters.Add("@Codigo", SqlDbType.Int).Value = codigoEmpresa;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable t = new DataTable();
                        da.Fill(t);
                        if (t.Rows.Count != 1)
                            throw new InvalidOperationException(
                                "Empresa não encontrada para impressão/e-mail.");
                        return t.Rows[0];
                    }
                }
            }
            finally { conexao.desconectar(); }
        }

        private static String NFSeAcbrTexto(System.Data.DataRow empresa,
            String campo)
        {
            // Convert.ToString turns DBNull into an empty string, so a NULL column comes back as
            // "" and not as null.
            return Convert.ToString(empresa[campo]).Trim();
        }

        private static String NFSeAcbrPastaBase()
        {
            // The folder is under the user's local application data, so each Windows user has
            // their own working folders.
            return System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Principal", "NFSe", "TrabalhosACBr");
        }

        /// <summary>
        /// Deletes only folders strictly inside the base folder: the prefix ends with a separator,
        /// so the base itself and a sibling such as TrabalhosACBrX are left alone. IO and
        /// permission errors are ignored, so a folder that cannot be deleted simply stays on disk.
        /// </summary>
        private static void NFSeAcbrLimparPasta(String pasta)
        {
            try
            {
                String baseCompleta = System.IO.Path.GetFullPath(NFSeAcbrPastaBase());
                String prefixo = baseCompleta + System.IO.Path.DirectorySeparatorChar;
                String alvo = System.IO.Path.GetFullPath(pasta);
                if (alvo.StartsWith(prefixo, StringComparison.OrdinalIgnoreCase)
                    && System.IO.Directory.Exists(alvo))
                    System.IO.Directory.Delete(alvo, true);
            }
            catch (System.IO.IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// Sets the ABRASF v2 layout and takes the municipality from the provider's IBGE code,
        /// which Int32.Parse turns into an exception if it is not numeric. Ambiente 1 selects
        /// production and any other value selects homologation, and PDFs are written into the given
        /// folder.
        /// </summary>
        private static void NFSeAcbrConfigurar(ACBrNFSe lib, NFSeDocumento d,
            System.Data.DataRow empresa, String pasta)
        {
            lib.Config.LayoutNFSe = LayoutNFSe.ABRASFv2;
            lib.Config.CodigoMunicipio = (CodigoMunicipio)Int32.Parse(
                d.Prestador.MunicipioIBGE, System.Globalization.CultureInfo.InvariantCulture);
            lib.Config.Ambiente = d.Ambiente == 1
                ? ACBrLib.Core.DFe.TipoAmbiente.taProducao
                : ACBrLib.Core.DFe.TipoAmbiente.taHomologacao;
            lib.Config.DFe.UF = d.Prestador.UF;
            lib.Config.DANFSe.PathPDF = pasta;
            lib.Config.Emitente.CNPJ = NFSeUtil.Documento(d.Prestador.Documento);
            lib.Config.Emitente.RazSocial = d.Prestador.Nome;
            lib.Config.DANFSe.Prefeitura = d.Prestador.Cidade;
            // The logo is cleared first, so a note whose company has no logo does not print with
            // an earlier path.
            lib.Config.DANFSe.Prestador.Logo = "";
            if (empresa["Logo"] != DBNull.Value)
            {
                byte[] bytes = empresa["Logo"] as byte[];
                if (bytes != null && bytes.Length > 0)
                {
                    String caminho = System.IO.Path.Combine(pasta, "logo-prestador.png");
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes))
                    using (System.Drawing.Image imagem = System.Drawing.Image.FromStream(ms)) {
                        imagem.Save(caminho, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    lib.Config.DANFSe.Prestador.Logo = caminho;
                }
            }
        }

        /// <summary>
        /// The lock covers loading, the folder and the library, so two operations never share ACBr
        /// state or files. Each run gets a new folder named by a 32-character hex GUID, and the
        /// finally block deletes it after the action returns, so an action must read any files it
        /// needs inside itself and return data, not paths.
        /// </summary>
        private static T NFSeAcbrExecutar<T>(int empresa, int codigo,
            Func<ACBrNFSe, NFSeDocumento, System.Data.DataRow, String, T> acao)
        {
            lock (NFSeAcbrSincronizacao)
            {
                NFSeDocumento d = NFSeAcbrCarregarAutorizada(empresa, codigo);
                System.Data.DataRow e = NFSeAcbrLerEmpresa(empresa);
                String pasta = System.IO.Path.Combine(NFSeAcbrPastaBase(),
                    Guid.NewGuid().ToString("N"));
                System.IO.Directory.CreateDirectory(pasta);
                try
                {
                    String xml = d.XmlNFSe;
                    using (ACBrNFSe lib = new ACBrNFSe("", ""))
                    {
                        NFSeAcbrConfigurar(lib, d, e, pasta);
                        // The list is cleared before loading, so only this one note is printed,
                        // rendered or sent.
                        lib.LimparLista();
                        lib.CarregarXML(xml);
                        return acao(lib, d, e, pasta);
                    }
                }
                finally { NFSeAcbrLimparPasta(pasta); }
            }
        }

        public void imprimirNFSeACBr(int codigoEmpresa, int codigoNFSe)
        {
            // The bool result only satisfies the generic helper and carries no meaning.
            NFSeAcbrExecutar<bool>(codigoEmpresa, codigoNFSe,
                (lib, d, empresa, pasta) =>
                {
                    lib.Imprimir("", 1, null, true, "");
                    return true;
                });
        }

        /// <summary>
        /// Searches the folder and its subfolders and requires exactly one PDF, since more than one
        /// would make it unclear which belongs to this note; the file must also start with "%PDF-".
        /// </summary>
        private static byte[] NFSeAcbrLerPdf(String pasta)
        {
            String[] arquivos = System.IO.Directory.GetFiles(pasta, "*.pdf",
                System.IO.SearchOption.AllDirectories);
            if (arquivos.Length != 1)
                throw new InvalidOperationException(
                    "O ACBr não gerou um único PDF da NFS-e na pasta desta operação.");
            byte[] pdf = System.IO.File.ReadAllBytes(arquivos[0]);
            if (pdf.Length < 5 || Encoding.ASCII.GetString(pdf, 0, 5) != "%PDF-")
                throw new InvalidOperationException(
                    "O arquivo gerado pelo ACBr não é um PDF.");
            return pdf;
        }

        public byte[] obterPdfNFSeACBr(int codigoEmpresa, int codigoNFSe)
        {
            return NFSeAcbrExecutar<byte[]>(codigoEmpresa, codigoNFSe,
                (lib, d, empresa, pasta) =>
                {
                    // ImprimirPDF writes into the PathPDF folder set by NFSeAcbrConfigurar, which
                    // is read before the helper deletes the folder.
                    lib.ImprimirPDF();
                    return NFSeAcbrLerPdf(pasta);
                });
        }

        private static String NFSeAcbrValidarDestinatarios(String destinatarios)
        {
            if (String.IsNullOrWhiteSpace(destinatarios)
                || destinatarios.IndexOfAny(new[] { '\r', '\n' }) >= 0)
                throw new InvalidOperationException(
                    "Informe o e-mail do destinatário.");
            String[] enderecos = destinatarios.Split(
                new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (enderecos.Length == 0)
                throw new InvalidOperationException("Informe o e-mail do destinatário.");
            String normalizado;
            try
            {
                normalizado = string.Join(";",
                    enderecos.Select(s => new System.Net.Mail.MailAddress(s.Trim()).Address)
                        .Distinct(StringComparer.OrdinalIgnoreCase));
            }
            catch (FormatException)
            {
                throw new InvalidOperationException(
                    "E-mail inválido. Separe vários destinatários por ponto e vírgula.");
            }
            return normalizado;
        }

        /// <summary>
        /// Checks the company's sender address, SMTP server and a port from 1 to 65535, and that
        /// both attachment files exist, before it clears and fills the mail object. Optional fields
        /// fall back: the sender name to the trade name, the subject to the note number and
        /// provider, and the body to a standard text.
        /// </summary>
        private static void NFSeAcbrPrepararEmail(ACBrMail mail, NFSeDocumento d,
            System.Data.DataRow empresa, String destinatarios,
            String arquivoXml, String arquivoPdf)
        {
            String destino = NFSeAcbrValidarDestinatarios(destinatarios);
            String remetente = NFSeAcbrTexto(empresa, "EmailDANFE");
            String smtp = NFSeAcbrTexto(empresa, "SMTPEmail");
            String portaTexto = NFSeAcbrTexto(empresa, "PortaEmail");
            Int32 porta;
            if (String.IsNullOrWhiteSpace(remetente)
                || String.IsNullOrWhiteSpace(smtp)
                || !Int32.TryParse(portaTexto, out porta) || porta < 1
                || porta > 65535)
                throw new InvalidOperationException(
                    "Confira EmailDANFE, SMTPEmail e PortaEmail no cadastro da empresa.");
            try { new System.Net.Mail.MailAddress(remetente); }
            catch (FormatException)
            {
                throw new InvalidOperationException(
                    "O e-mail remetente da empresa é inválido.");
            }
            if (!System.IO.File.Exists(arquivoXml) || !System.IO.File.Exists(arquivoPdf))
                throw new InvalidOperationException(
                    "O XML autorizado ou o PDF não foi preparado para o envio.");
            mail.Clear();
            String nomeRemetente = NFSeAcbrTexto(empresa, "NomeEmail");
            mail.Config.Nome = nomeRemetente.Length > 0
                ? nomeRemetente : NFSeAcbrTexto(empresa, "Fantasia");
            mail.Config.Conta = remetente;
            mail.Config.Usuario = NFSeAcbrTexto(empresa, "UsuarioEmail");
            // The password is read without Trim, unlike the other fields, so leading or trailing
            // spaces stay part of it.
            mail.Config.Senha = Convert.ToString(empresa["SenhaEmail"]);
            mail.Config.Servidor = smtp;
            mail.Config.Porta = porta.ToString(
                System.Globalization.CultureInfo.InvariantCulture);
            // SSL and TLS are turned on only by "S" in either case; any other value, empty
            // included, turns them off.
            mail.Config.SSL = NFSeAcbrTexto(empresa, "SSLEmail")
                .Equals("S", StringComparison.OrdinalIgnoreCase);
            mail.Config.TLS = NFSeAcbrTexto(empresa, "TSLEmail")
                .Equals("S", StringComparison.OrdinalIgnoreCase);
            String assunto = NFSeAcbrTexto(empresa, "AssuntoEmail");
            if (assunto.Length == 0)
                assunto = "NFS-e " + d.NumeroNFSe + " - " + d.Prestador.Nome;
            String corpo = Convert.ToString(empresa["MensagemEmail"]);
            if (String.IsNullOrWhiteSpace(corpo))
                corpo = "Olá,\r\n\r\nSeguem o XML autorizado e o PDF da NFS-e nº "
                    + d.NumeroNFSe + ".\r\n\r\n" + d.Prestador.Nome;
            // The list was already normalized, so splitting it again yields no empty or duplicate
            // addresses.
            foreach (String endereco in destino.Split(';'))
                mail.AddAddress(endereco, "");
            mail.SetSubject(assunto);
            mail.AddAltBody(corpo);
            mail.AddAttachment(arquivoXml, "XML autorizado da NFS-e",
                MailAttachmentDisposition.Attachment);
            mail.AddAttachment(arquivoPdf, "DANFSe em PDF",
                MailAttachmentDisposition.Attachment);
        }

        public void enviarEmailNFSeACBr(int codigoEmpresa, int codigoNFSe,
            String destinatarios)
        {
            // The recipients are checked before the lock is taken, so a bad address fails without
            // loading the note or creating a folder.
            String destino = NFSeAcbrValidarDestinatarios(destinatarios);
            NFSeAcbrExecutar<bool>(codigoEmpresa, codigoNFSe,
                (lib, d, empresa, pasta) =>
                {
                    lib.ImprimirPDF();
                    // Called only to check that there is exactly one valid PDF, so the Single call
                    // below cannot throw.
                    NFSeAcbrLerPdf(pasta);
                    String arquivoPdf = System.IO.Directory.GetFiles(
                        pasta, "*.pdf", System.IO.SearchOption.AllDirectories).Single();
                    String arquivoXml = System.IO.Path.Combine(pasta,
                        d.Chave + "-nfse.xml");
                    // The XML is written as UTF-8 without a byte order mark, in a file named after
                    // the note key, inside the folder that is deleted afterwards.
                    System.IO.File.WriteAllText(arquivoXml, d.XmlNFSe,
                        new UTF8Encoding(false));
                    using (ACBrMail mail = new ACBrMail("", ""))
                    {
                        NFSeAcbrPrepararEmail(mail, d, empresa, destino,
                            arquivoXml, arquivoPdf);
                        // Sending happens inside the action, because the attachments disappear
                        // once the helper deletes the folder.
                        mail.Send();
                    }
                    return true;
                });
        }

        public static partial class RecuperacaoNfceUnimake
        {
            /// <summary>
            /// Stores the signed XML of an NFC-e attempt for a sale on the open connection the
            /// caller supplies, taking the key from the XML. Empty XML is ignored, and an identical
            /// company, sale, key and XML row is not stored twice. The UPDLOCK and HOLDLOCK hints
            /// keep the range checked by NOT EXISTS locked until the statement's transaction ends,
            /// so two identical concurrent calls cannot both insert.
            /// </summary>
            public static void GuardarTentativa(SqlConnection db, int empresa,
                string venda, string xml)
            {
                if (string.IsNullOrWhiteSpace(xml)) return;
                XElement nota = IdentidadeNfceRecuperacao.Nota(xml);
                string chave = IdentidadeNfceRecuperacao.Chave(nota);
                using (SqlCommand cmd = new SqlCommand(@"
IF NOT EXISTS (SELECT 1 FROM dbo.NotaFiscalCTentativaNfce WITH (UPDLOCK, HOLDLOCK)
 WHERE CodEmp=@Empresa AND CodVendaC=@Venda AND Chave=@Chave AND XMLAssinado=@Xml)
 INSERT INTO dbo.NotaFiscalCTentativaNfce(CodEmp,CodVendaC,Chave,XMLAssinado)
 VALUES(@Empresa,@Venda,@Chave,@Xml);", db)) {
                    // Parametros binds @Empresa, @Venda and @Chave, which the SQL uses together
                    // with @Xml.
                    Parametros(cmd, empresa, venda, chave);
                    // Size -1 maps to nvarchar(max), so long XML is sent whole and not cut to a
                    // fixed length.
                    cmd.Parameters.Add("@Xml", System.Data.SqlDbType.NVarChar, -1).Value = xml;
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
