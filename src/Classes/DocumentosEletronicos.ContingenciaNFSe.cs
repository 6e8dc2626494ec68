/*
 * Sends NFC-e notes left in contingency to SEFAZ, and emits, queries and reconciles NFS-e
 * documents in the national standard, all through the Unimake DFe library. The NFC-e path reads
 * the company's CONTINGENCIA notes and handles them one by one: it signs and validates each note,
 * stores the signed XML, transmits it and writes ENVIADA or PENDENTE back to NotaFiscalC and
 * VendaC through the shared comando and conn fields. The NFS-e path loads a document through
 * NFSeRepositorio, opens an operation with IniciarOperacao and logs raw replies with
 * RegistrarRetorno. It then closes with Concluir in a finally block, so the stored status also
 * reflects failed attempts. Static helpers build configurations, parse XML, recognise authorised
 * notes, errors and cancellation events, and reach an event-query class by reflection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Windows;
using System.Xml.Linq;

using Unimake.Business.DFe.Servicos;
using Unimake.Exceptions;
using Unimake.Unidanfe;
using Unimake.Business.DFe.Servicos.NFSe;
using Unimake.Unidanfe.PostBack;

namespace Principal.Classes
{
    public partial class DocumentosEletronicos
    {
        /// <summary>
        /// Handles the company's contingency NFC-e notes in order. The first note that fails is set
        /// back to PENDENTE and the method returns at once, so later notes keep CONTINGENCIA until
        /// the next call. retorno ends as "OK" only when every note was authorised or none was
        /// found.
        /// </summary>
        public void enviaNFCEContingencia(int codigoEmpresa, out string retorno)
        {
            retorno = "";

            comando.Connection = conn.conectar();

            // Connectivity is checked first, so without it no note is read or altered and the
            // caller gets "SEM INTERNET".
            bool ok = VerificarConexaoRobusta(2000);

            if (!ok)
            {
                retorno = "SEM INTERNET";
                return;
            }

            // Company data must load before any note is touched; on failure nothing is changed.
            if (!buscaDadosEmpresa(codigoEmpresa))
            {
                retorno = "Não foi possível encontrar os dados da empresa";
                return;
            }

            var lstNotas = new List<notasContigencia>();

            conn.desconectar();

            // Only this company's NFCE rows still marked CONTINGENCIA are picked up; rows already
            // sent or set back to PENDENTE are ignored.
            string sql = @"
        select Codigo, NumeroNota, XMLNFE, CodVendaC
          from NotaFiscalC
         where CodEmp = @CodEmp
           and Status = 'CONTINGENCIA'
           and ModeloNota = 'NFCE'";

            SqlCommand cmd = new SqlCommand(sql, conn.conectar());
            cmd.Parameters.AddWithValue("@CodEmp", codigoEmpresa);

            SqlDataReader rd = cmd.ExecuteReader();

            // int.Parse throws on a null or non-numeric column. This loop runs outside the
            // per-note try, so such a row ends the call with an exception before any note is sent.
            while (rd.Read())
            {
                notasContigencia n = new notasContigencia();
                n.CodNotaFiscalC = int.Parse(rd["Codigo"].ToString());
                n.numeroNota = int.Parse(rd["NumeroNota"].ToString());
                n.xmlNFCE = rd["XMLNFE"].ToString();
                n.CodVendaC = int.Parse(rd["CodVendaC"].ToString());

                lstNotas.Add(n);
            }

            conn.desconectar();

            if (lstNotas.Count == 0)
            {
                retorno = "OK";
                return;
            }

            // Each note runs inside its own try, but every failure path returns, so only a
            // successful authorisation lets the loop go on to the next note.
            for (int i = 0; i < lstNotas.Count; i++)
            {
                int codigovenda = lstNotas[i].CodVendaC;

                try
                {
                    string cscNFCE = "";
                    int idTokenNFCE = 0;

                    conn.desconectar();

                    // The CSC and its token id are reread for every note and go into the
                    // Configuracao that Autorizacao uses.
                    string sqlCSC = @"
                select IDTokenNFCE,
                       CSCNFCE
                  from Empresa
                 where Codigo = @Codigo";

                    SqlCommand cmdCSC = new SqlCommand(sqlCSC, conn.conectar());
                    cmdCSC.Parameters.AddWithValue("@Codigo", codigoEmpresa);

                    SqlDataReader rdCSC = cmdCSC.ExecuteReader();

                    if (rdCSC.Read())
                    {
                        cscNFCE = rdCSC["CSCNFCE"].ToString();
                        idTokenNFCE = int.Parse(rdCSC["IDTokenNFCE"].ToString());
                    }

                    conn.desconectar();

                    CertificadoEmpresa certificado = new CertificadoEmpresa(conn);
                    X509Certificate2 cert;
                    string err;
                    // A certificate that cannot be loaded ends the call without changing the note
                    // and without setting retorno.
                    if (!certificado.Carregar(codigoEmpresa, out cert, out err)) return;

                    Unimake.Business.DFe.Servicos.Configuracao config = new Unimake.Business.DFe.Servicos.Configuracao
                    {
                        TipoDFe = TipoDFe.NFCe,
                        TipoEmissao = TipoEmissao.Normal,
                        CertificadoDigital = cert,
                        CSC = cscNFCE,
                        CSCIDToken = idTokenNFCE
                    };

                    Unimake.Business.DFe.Xml.NFe.EnviNFe enviNFe;
                    if (ok)
                    {
                        // Queries the SEFAZ service status with the emitter's UF and the
                        // configured environment. cStat 107 means the service is running; any
                        // other value, or no reply, puts this sale back to PENDENTE before
                        // anything is transmitted.
                        var consStatServ = new Unimake.Business.DFe.Xml.NFe.ConsStatServ
                        {
                            Versao = "4.00",
                            CUF = UF(ufemitente),
                            TpAmb = buscaAmbiente()
                        };

                        var configStatus = new Unimake.Business.DFe.Servicos.Configuracao
                        {
                            TipoDFe = TipoDFe.NFCe,
                            TipoEmissao = TipoEmissao.Normal,
                            CertificadoDigital = cert
                        };

                        var statusServico = new Unimake.Business.DFe.Servicos.NFCe.StatusServico(consStatServ, configStatus);
                        statusServico.Executar();

                        if (statusServico.Result == null || statusServico.Result.CStat != 107)
                        {
                            MarcarNFCEComoPendente(codigoEmpresa, codigovenda);
                            retorno = "SERVIÇO NÃO DISPONÍVEL. NFCe voltou para PENDENTE.";
                            return;
                        }
                    }

                    {
                        // Wraps the stored contingency XML in a synchronous batch (IndSinc Sim)
                        // holding exactly one NFe, so the authorisation reply carries the note's
                        // protocol directly.
                        enviNFe = new Unimake.Business.DFe.Xml.NFe.EnviNFe
                        {
                            Versao = "4.00",
                            IdLote = GerarIdLoteNFCE(lstNotas[i].CodNotaFiscalC),
                            IndSinc = Unimake.Business.DFe.Servicos.SimNao.Sim,
                            NFe = new List<Unimake.Business.DFe.Xml.NFe.NFe>
                            {
                            Unimake.Business.DFe.Utility.XMLUtility.Deserializar<Unimake.Business.DFe.Xml.NFe.NFe>(lstNotas[i].xmlNFCE)
                            }
                        };
                    }

                    string xmlAssinado = "";
                    var autorizacao = null as Unimake.Business.DFe.Servicos.NFCe.Autorizacao;
                    try
                    {
                        {
                            // Building Autorizacao produces the signed XML. The NFe element is
                            // copied out and the signed batch is checked against the schema; any
                            // exception here, from signing or from validation, sets the sale to
                            // PENDENTE.
                            autorizacao = new Unimake.Business.DFe.Servicos.NFCe.Autorizacao(enviNFe, config);
                            xmlAssinado = autorizacao.ConteudoXMLAssinado.GetElementsByTagName("NFe")[0].OuterXml;
                            Unimake.Business.DFe.ValidarSchema validarSchema = new Unimake.Business.DFe.ValidarSchema();
                            validarSchema.Validar(autorizacao.ConteudoXMLAssinado, TipoDFe.NFe.ToString() + "." + config.SchemaArquivo, config.TargetNS);
                        }
                    }
                    catch (System.Exception)
                    {
                        MarcarNFCEComoPendente(codigoEmpresa, codigovenda);
                        retorno = "Erro de validação"; return;
                    }

                    // The access key comes from the deserialised note. It is stored with the
                    // signed XML before Executar, so the database keeps the signed copy even if
                    // the transmission throws.
                    string chaveNFe = enviNFe.NFe[0].InfNFe[0].Chave;

                    AtualizarNFCEAssinada(codigoEmpresa, codigovenda, chaveNFe, xmlAssinado);

                    autorizacao.Executar();
                    if (autorizacao.Result == null)
                    {
                        MarcarNFCEComoPendente(codigoEmpresa, codigovenda);
                        retorno = "NFCe sem retorno da SEFAZ. Nota voltou para PENDENTE.";
                        return;
                    }

                    if (autorizacao.Result.CStat == 656)
                    {
                        // 656 - limite de envio de nota por IP (Consumo Indevido).
                        // Pode ser transiente; deixa PENDENTE para o próximo disparo reenviar.
                        MarcarNFCEComoPendente(codigoEmpresa, codigovenda);
                        retorno = "NFCe voltou para PENDENTE - 656 Consumo indevido. Aguarde antes de reenviar.";
                        return;
                    }

                    // 104 means the batch was processed. Any other batch status returns the sale
                    // to PENDENTE with SEFAZ's code and reason.
                    if (autorizacao.Result.CStat != 104)
                    {
                        MarcarNFCEComoPendente(codigoEmpresa, codigovenda);
                        retorno =
                            "NFCe voltou para PENDENTE - Motivo: " +
                            autorizacao.Result.CStat.ToString() + " " +
                            autorizacao.Result.XMotivo;
                        return;
                    }

                    // A processed batch must still carry protNFe/infProt, because the note's own
                    // outcome is read from there.
                    if (autorizacao.Result.ProtNFe == null ||
                        autorizacao.Result.ProtNFe.InfProt == null)
                    {
                        MarcarNFCEComoPendente(codigoEmpresa, codigovenda);
                        retorno = "NFCe voltou para PENDENTE - Lote processado sem protocolo.";
                        return;
                    }

                    // 100 is an authorised note. The protocol number and the nfeProc XML (note
                    // plus protocol) found by the access key in NfeProcResults replace the signed
                    // XML stored earlier.
                    if (autorizacao.Result.ProtNFe.InfProt.CStat == 100)
                    {
                        string protocoloComCSC = autorizacao.Result.ProtNFe.InfProt.NProt;
                        string xmlRetorno =
                            autorizacao.NfeProcResults[autorizacao.EnviNFe.NFe[0].InfNFe[0].Chave]
                            .GerarXML().OuterXml;

                        conn.desconectar();
                        conn.conectar();

                        // The WHERE matches every NFCE row of this sale and company, not only the
                        // Codigo read above. DataEmissao and DataHoraEmissao take the database
                        // server's clock.
                        comando.CommandText = @"
                    update NotaFiscalC
                       set Status = 'ENVIADA',
                           Protocolo = @Protocolo,
                           XMLNFE = @XMLNFE,
                           DataEmissao = getdate(),
                           DataHoraEmissao = getdate()
                     where CodVendaC = @CodVendaC
                       and CodEmp = @CodEmp
                       and ModeloNota = 'NFCE'";

                        comando.Parameters.Clear();
                        comando.Parameters.AddWithValue("@Protocolo", protocoloComCSC);
                        comando.Parameters.AddWithValue("@XMLNFE", xmlRetorno);
                        comando.Parameters.AddWithValue("@CodVendaC", codigovenda);
                        comando.Parameters.AddWithValue("@CodEmp", codigoEmpresa);

                        comando.ExecuteNonQuery();
                        conn.desconectar();

                        conn.desconectar();
                        conn.conectar();

                        // The sale itself is flagged as sent, so VendaC agrees with NotaFiscalC.
                        comando.CommandText = @"
                    update VendaC
                       set StatusSAT = 'ENVIADA',
                           TipoFiscal = 'NFCE'
                     where Codigo = @Codigo";

                        comando.Parameters.Clear();
                        comando.Parameters.AddWithValue("@Codigo", codigovenda);
                        comando.ExecuteNonQuery();
                        conn.desconectar();

                        retorno = "OK";
                        // continue moves on to the next note; this is the only path through the
                        // loop body that does not end the method.
                        continue;
                    }

                    // Any other note-level status returns the sale to PENDENTE, with SEFAZ's own
                    // code and text in retorno.
                    MarcarNFCEComoPendente(codigoEmpresa, codigovenda);
                    retorno =
                        "NFCe voltou para PENDENTE - Motivo: " +
                        autorizacao.Result.ProtNFe.InfProt.CStat.ToString() + " " +
                        autorizacao.Result.ProtNFe.InfProt.XMotivo;
                    return;
                }
                catch (System.Exception ex)
                {
                    // Failures in deserialisation, database access or transmission for this note
                    // return the sale to PENDENTE and put the exception message into retorno.
                    MarcarNFCEComoPendente(codigoEmpresa, codigovenda);
                    retorno =
                        "Erro ao enviar NFCe em contingência. Nota voltou para PENDENTE. Motivo: " +
                        ex.Message;
                    return;
                }
            }
        }

        /// <summary>
        /// Stores the access key, the signed XML and, as the file name, the same key on the sale's
        /// NFCE rows. Status is left unchanged, so the note remains CONTINGENCIA until a later
        /// update.
        /// </summary>
        private void AtualizarNFCEAssinada(int codigoEmpresa, int codigovenda, string chaveNFe, string xmlNFeAssinado)
        {
            conn.desconectar();
            conn.conectar();

            comando.CommandText = @"
        update NotaFiscalC
           set Chave = @Chave,
               XMLNFE = @XMLNFE,
               NomeArquivoXML = @NomeArquivoXML
         where CodVendaC = @CodVendaC
           and CodEmp = @CodEmp
           and ModeloNota = 'NFCE'";

            comando.Parameters.Clear();
            comando.Parameters.AddWithValue("@Chave", chaveNFe);
            comando.Parameters.AddWithValue("@XMLNFE", xmlNFeAssinado);
            comando.Parameters.AddWithValue("@NomeArquivoXML", chaveNFe);
            comando.Parameters.AddWithValue("@CodVendaC", codigovenda);
            comando.Parameters.AddWithValue("@CodEmp", codigoEmpresa);

            comando.ExecuteNonQuery();
            conn.desconectar();
        }

        /// <summary>
        /// Sets NotaFiscalC and VendaC back to PENDENTE in two separate commands, each on a fresh
        /// connection, with no transaction joining them.
        /// </summary>
        private void MarcarNFCEComoPendente(int codigoEmpresa, int codigovenda)
        {
            conn.desconectar();
            conn.conectar();

            comando.CommandText = @"
        update NotaFiscalC
           set Status = 'PENDENTE'
         where CodVendaC = @CodVendaC
           and CodEmp = @CodEmp
           and ModeloNota = 'NFCE'";

            comando.Parameters.Clear();
            comando.Parameters.AddWithValue("@CodVendaC", codigovenda);
            comando.Parameters.AddWithValue("@CodEmp", codigoEmpresa);

            comando.ExecuteNonQuery();
            conn.desconectar();

            conn.desconectar();
            conn.conectar();

            comando.CommandText = @"
        update VendaC
           set StatusSAT = 'PENDENTE',
               TipoFiscal = 'NFCE'
         where Codigo = @Codigo";

            comando.Parameters.Clear();
            comando.Parameters.AddWithValue("@Codigo", codigovenda);
            comando.ExecuteNonQuery();
            conn.desconectar();
        }

        /// <summary>
        /// Builds a batch id of at most 15 digits from the note code followed by the time as
        /// HHmmssfff. Example: code 1234 at 14:05:09.123 gives 1234140509123 (13 digits), padded to
        /// 001234140509123. Code 1234567 gives 16 digits, so the leading digit is dropped, leaving
        /// 234567140509123.
        /// </summary>
        private string GerarIdLoteNFCE(int codigoNotaFiscal)
        {
            string id = codigoNotaFiscal.ToString() + DateTime.Now.ToString("HHmmssfff");

            if (id.Length > 15)
                id = id.Substring(id.Length - 15);

            return id.PadLeft(15, '0');
        }
        /// <summary>
        /// Loads the company's certificate on a short-lived Conexao, which is closed in finally
        /// even when loading fails. It then refuses a certificate without a private key or outside
        /// NotBefore..NotAfter. The result targets the national NFS-e standard with schema 1.01 and
        /// a fixed CodigoMunicipio. It uses production only when d.Ambiente is 1; any other value
        /// means homologation.
        /// </summary>
        private static Unimake.Business.DFe.Servicos.Configuracao NFSeConfiguracao(NFSeDocumento d, Unimake.Business.DFe.Servicos.Servico servico)
        {
            Conexao conn = new Conexao();
            X509Certificate2 cert;
            try
            {
                string err;
                CertificadoEmpresa certificado = new CertificadoEmpresa(conn);
                if (!certificado.Carregar(d.CodEmp, out cert, out err))
                    throw new System.InvalidOperationException(err);
            }
            finally { conn.desconectar(); }

            if (cert == null || !cert.HasPrivateKey)
                throw new System.InvalidOperationException("Certificado sem chave privada.");
            if (DateTime.Now < cert.NotBefore || DateTime.Now > cert.NotAfter)
                throw new System.InvalidOperationException("O certificado está fora do período de validade.");
            return new Unimake.Business.DFe.Servicos.Configuracao
            {
                TipoDFe = Unimake.Business.DFe.Servicos.TipoDFe.NFSe,
                TipoAmbiente = d.Ambiente == 1 ? Unimake.Business.DFe.Servicos.TipoAmbiente.Producao : Unimake.Business.DFe.Servicos.TipoAmbiente.Homologacao,
                CertificadoDigital = cert,
                Servico = servico,
                SchemaVersao = "1.01",
                CodigoMunicipio = 1001058,
                PadraoNFSe = Unimake.Business.DFe.Servicos.PadraoNFSe.NACIONAL
            };
        }
        /// <summary>
        /// Parses a string into an XmlDocument, keeping whitespace as written. DTDs are rejected
        /// and no external resource is resolved, so the string is the only input read.
        /// </summary>
        private static XmlDocument NFSeXmlDocument(string xml)
        {
            var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            using (var sr = new System.IO.StringReader(xml))
            using (var r = XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                doc.Load(r);
            return doc;
        }
        /// <summary>
        /// Builds a query root in the national NFS-e namespace with one child carrying the Id. For
        /// example, ("DPS", "infDPS", id) gives a DPS element, versao 1.01, containing an empty
        /// infDPS whose Id is id.
        /// </summary>
        private static string NFSeConsulta(string raiz, string grupo, string id)
        {
            XNamespace ns = "http://www.sped.fazenda.gov.br/nfse";
            return new System.Xml.Linq.XElement(ns + raiz, new XAttribute("versao", "1.01"),
                new XElement(ns + grupo, new XAttribute("Id", id))).ToString();
        }
        /// <summary>
        /// Turns a reply into a readable message. Leaf elements named codigo, descricao,
        /// complemento, mensagem or xmotivo (compared in lowercase) are collected, empty and
        /// repeated texts are dropped, and the rest are joined with " | ". If nothing matches, or
        /// the text does not parse, the raw reply is returned.
        /// </summary>
        private static string NFSeErroTexto(string retorno)
        {
            if (string.IsNullOrWhiteSpace(retorno)) return "O serviço não devolveu conteúdo. Consulte antes de reenviar.";
            try
            {
                var x = NFSeUtil.LerXml(retorno);
                string[] aceitos = new string[] { "codigo", "descricao", "complemento", "mensagem", "xmotivo" };
                var itens = x.Descendants().Where(e => e.HasElements == false && aceitos.Contains(e.Name.LocalName.ToLowerInvariant())).Select(e => e.Value).Where(s => s.Length > 0).Distinct().ToArray();
                return itens.Length > 0 ? string.Join(" | ", itens) : retorno;
            }
            catch { return retorno; }
        }
        /// <summary>
        /// True when the reply parses and has an element named erro or erros, in any letter case,
        /// with non-blank text. A reply that cannot be parsed counts as having no error.
        /// </summary>
        private static bool NFSeTemErro(string retorno)
        {
            try
            {
                return NFSeUtil.LerXml(retorno).Descendants().Any(e => (e.Name.LocalName.Equals("erro", StringComparison.OrdinalIgnoreCase) || e.Name.LocalName.Equals("erros", StringComparison.OrdinalIgnoreCase)) && !string.IsNullOrWhiteSpace(e.Value));
            }
            catch { return false; }
        }
        /// <summary>
        /// A plain substring check on the lowercased reply, so these words match anywhere in it,
        /// not only inside error elements; null is treated as empty.
        /// </summary>
        private static bool NFSeErroDuplicidade(string retorno)
        {
            string x = (retorno ?? "").ToLowerInvariant();
            return x.Contains("duplic") || x.Contains("já existe") || x.Contains("ja existe") || x.Contains("já foi emitida") || x.Contains("ja foi emitida");
        }
        /// <summary>
        /// Delegates to NFSeRepositorio.Preparar, the same step emitirNFSe runs before a fresh
        /// emission.
        /// </summary>
        public NFSeDocumento gerarXmlNFSe(int codigoEmpresa, int codigoNFSe)
        {
            return new NFSeRepositorio().Preparar(codigoEmpresa, codigoNFSe);
        }
        /// <summary>
        /// Works in two modes. A resend transmits the stored DPS unchanged and is allowed only
        /// while the note is PROCESSANDO with a DPS present. A normal emission is allowed only from
        /// PENDENTE or REJEITADA and regenerates the DPS first.
        /// </summary>
        public NFSeDocumento emitirNFSe(int codigoEmpresa, int codigoNFSe, bool reenviarMesmaDPS = false)
        {
            var repo = new NFSeRepositorio();
            var d = repo.Carregar(codigoEmpresa, codigoNFSe);
            if (reenviarMesmaDPS)
            {
                if (d.Status != "PROCESSANDO" || string.IsNullOrWhiteSpace(d.XmlDPS))
                    throw new System.InvalidOperationException("O reenvio exige uma DPS original com resultado incerto.");
            }
            else
            {
                if (d.Status != "PENDENTE" && d.Status != "REJEITADA")
                    throw new System.InvalidOperationException("Somente notas pendentes ou rejeitadas podem gerar um XML corrigido. Consulte a situação da nota.");
                d = repo.Preparar(codigoEmpresa, codigoNFSe);
            }
            // The certificate is checked before IniciarOperacao, so a certificate failure leaves
            // no operation recorded.
            var config = NFSeConfiguracao(d, Unimake.Business.DFe.Servicos.Servico.NFSeGerarNfse);
            var operacao = repo.IniciarOperacao(codigoEmpresa, codigoNFSe, reenviarMesmaDPS ? "REENVIAR" : "EMITIR", d.XmlDPS, d.Versao);
            string retorno = "";
            // PROCESSANDO is the default outcome. Unless the reply proves an authorised note or a
            // plain rejection, Concluir stores the result as uncertain, to be settled by
            // consultarNFSe.
            string status = "PROCESSANDO";
            string xml = null, chave = null, numero = null;
            try
            {
                using (var servico = new GerarNfse(NFSeXmlDocument(d.XmlDPS), config))
                {
                    servico.Executar();
                    retorno = servico.RetornoWSString;
                    // The raw reply is logged before it is interpreted, so it is kept even if the
                    // checks below throw.
                    repo.RegistrarRetorno(d.Codigo, operacao, retorno);
                    string apenasNFSe = NFSeExtrairAutorizada(retorno);
                    if (!string.IsNullOrWhiteSpace(apenasNFSe))
                    {
                        string c, n;
                        // Throws unless the returned NFS-e matches this DPS, environment and
                        // provider. In that case status is still PROCESSANDO when the generic
                        // catch and finally run.
                        NFSeConferirAutorizada(d, apenasNFSe, out c, out n);
                        xml = apenasNFSe; chave = c; numero = n; status = "ENVIADA";
                    }
                    else if (NFSeTemErro(retorno))
                    {
                        // An error reply rejects the note only on a first emission whose text does
                        // not mention duplication. A duplicate or a resend stays PROCESSANDO,
                        // since a note may already exist for this DPS.
                        if (!reenviarMesmaDPS && !NFSeErroDuplicidade(retorno)) status = "REJEITADA";
                    }
                }
            }
            catch (Unimake.Exceptions.ValidarXMLException ex)
            {
                // Local validation stopped the emission before transmission. A first emission
                // becomes REJEITADA for correction, while a resend stays PROCESSANDO because an
                // earlier send of the same DPS may have succeeded.
                status = reenviarMesmaDPS ? "PROCESSANDO" : "REJEITADA";
                retorno += "\nFalha local antes da transmissão: " + ex.Message;
                repo.RegistrarRetorno(d.Codigo, operacao, retorno);
                throw new System.InvalidOperationException("A biblioteca interrompeu a emissão por uma validação local. " + ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                // Any other failure keeps PROCESSANDO, because the request may have reached the
                // service; the message tells the caller to consult before resending.
                retorno += "\nFalha na emissão: " + ex.Message;
                repo.RegistrarRetorno(d.Codigo, operacao, retorno);
                throw new System.InvalidOperationException("Não foi possível confirmar a emissão. Use Consultar antes de reenviar. " + ex.Message, ex);
            }
            finally { repo.Concluir(codigoEmpresa, codigoNFSe, operacao, status, retorno, xml, chave, numero, null, null); }
            // Concluir in finally has already stored the status, the reply and any key and number,
            // so the reloaded document shows the final state.
            return repo.Carregar(codigoEmpresa, codigoNFSe);
        }
        /// <summary>
        /// Returns the whole reply only when its root is NFSe in the national namespace, that is,
        /// when the reply is the authorised note itself. An empty or malformed reply, or any other
        /// root, gives null.
        /// </summary>
        private static string NFSeExtrairAutorizada(string retorno)
        {
            if (string.IsNullOrWhiteSpace(retorno)) return null;
            try
            {
                var doc = NFSeUtil.LerXml(retorno);
                XNamespace ns = "http://www.sped.fazenda.gov.br/nfse";
                var root = doc.Root;
                return root != null && root.Name == ns + "NFSe" ? retorno : null;
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }
        /// <summary>
        /// Finds the event-query type and the NFSeConsultarEventosDiversos service value by name
        /// through reflection, so the code runs whether or not the installed library has them. If
        /// the type, the enum value, the (XmlDocument, Configuracao) constructor, Executar or
        /// RetornoWSString is missing, it returns false with an explanatory retorno. Otherwise it
        /// sends the request and returns true with the raw reply. It unwraps
        /// TargetInvocationException into InvalidOperationException and disposes the instance if it
        /// is IDisposable.
        /// </summary>
        private static bool NFSeConsultarEventoCompativel(NFSeDocumento d, string pedido, out string retorno)
        {
            retorno = "A DLL Unimake instalada não disponibiliza a consulta de eventos usada por este módulo. O cancelamento não foi reconciliado por esta consulta; confira o evento no portal nacional ou utilize uma versão compatível da DLL.";
            Type tipo = typeof(Unimake.Business.DFe.Servicos.NFSe.ConsultarNfse).Assembly.GetType("Unimake.Business.DFe.Servicos.NFSe.ConsultarEvento", false);
            Unimake.Business.DFe.Servicos.Servico servico;
            if (tipo == null || !System.Enum.TryParse<Unimake.Business.DFe.Servicos.Servico>("NFSeConsultarEventosDiversos", out servico)) return false;
            System.Reflection.ConstructorInfo ctor = tipo.GetConstructor(new Type[] { typeof(XmlDocument), typeof(Unimake.Business.DFe.Servicos.Configuracao) });
            System.Reflection.MethodInfo executar = tipo.GetMethod("Executar", Type.EmptyTypes);
            System.Reflection.PropertyInfo prop = tipo.GetProperty("RetornoWSString");
            if (ctor == null || executar == null || prop == null) return false;
            var config = NFSeConfiguracao(d, servico);
            object consulta = null;
            try
            {
                consulta = ctor.Invoke(new object[] { NFSeXmlDocument(pedido), config });
                executar.Invoke(consulta, null);
                retorno = Convert.ToString(prop.GetValue(consulta, null));
                return true;
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                var inner = ex.InnerException ?? ex;
                throw new System.InvalidOperationException("Falha ao consultar o evento de cancelamento: " + inner.Message, inner);
            }
            finally
            {
                var disp = consulta as System.IDisposable;
                if (disp != null) disp.Dispose();
            }
        }
        /// <summary>
        /// Checks that the reply's infNFSe holds an infDPS whose Id, tpAmb and provider CNPJ
        /// (compared through NFSeUtil.Documento) equal this document's. It then takes the key from
        /// the infNFSe Id, removing a leading NFS or ID. Example: an Id of NFS followed by 50
        /// digits yields those 50 digits; the key must be exactly 50 uppercase letters or digits,
        /// and nNFSe must be present.
        /// </summary>
        private static void NFSeConferirAutorizada(NFSeDocumento d, string xml, out string chave, out string numero)
        {
            XNamespace ns = "http://www.sped.fazenda.gov.br/nfse";
            var doc = NFSeUtil.LerXml(xml);
            var inf = doc.Root == null || doc.Root.Name != ns + "NFSe" ? null : doc.Root.Element(ns + "infNFSe");
            if (inf == null) throw new System.InvalidOperationException("O retorno não contém uma NFS-e completa.");
            var dps = inf.Descendants(ns + "infDPS").FirstOrDefault();
            if (dps == null || (string)dps.Attribute("Id") != d.IdDPS || (string)dps.Element(ns + "tpAmb") != d.Ambiente.ToString() || dps.Element(ns + "prest") == null || NFSeUtil.Documento((string)dps.Element(ns + "prest").Element(ns + "CNPJ")) != NFSeUtil.Documento(d.Prestador.Documento))
                throw new System.InvalidOperationException("A NFS-e retornada não corresponde à DPS/empresa/ambiente desta emissão.");
            string id = (string)inf.Attribute("Id") ?? "";
            chave = id.StartsWith("NFS", StringComparison.Ordinal) ? id.Substring(3) : id.StartsWith("ID", StringComparison.Ordinal) ? id.Substring(2) : id;
            if (!System.Text.RegularExpressions.Regex.IsMatch(chave, "^[A-Z0-9]{50}$")) throw new System.InvalidOperationException("Chave da NFS-e retornada inválida.");
            numero = (string)inf.Element(ns + "nNFSe");
            if (string.IsNullOrWhiteSpace(numero)) throw new System.InvalidOperationException("Número da NFS-e ausente no retorno.");
        }
        /// <summary>
        /// Reconciles a note with the service; notes already CANCELADA return untouched. Without a
        /// stored key it first asks for chaveAcesso by DPS Id; with a key it fetches the note and
        /// then looks for a cancellation event. Failures after IniciarOperacao are appended to the
        /// logged reply instead of thrown, and Concluir in finally writes the outcome.
        /// </summary>
        public NFSeDocumento consultarNFSe(int codigoEmpresa, int codigoNFSe)
        {
            var repo = new NFSeRepositorio();
            var d = repo.Carregar(codigoEmpresa, codigoNFSe);
            if (string.IsNullOrWhiteSpace(d.IdDPS)) throw new System.InvalidOperationException("A nota ainda não tem DPS reservada.");
            if (d.Status == "CANCELADA") return d;
            var config = NFSeConfiguracao(d, Unimake.Business.DFe.Servicos.Servico.NFSeConsultarNfsePorRps);
            var operacao = repo.IniciarOperacao(codigoEmpresa, codigoNFSe, "CONSULTAR", d.IdDPS, d.Versao);
            string retorno = "", status = d.Status, xml = null, chave = d.Chave, numero = d.NumeroNFSe, protocolo = null;
            try
            {
                if (string.IsNullOrWhiteSpace(chave))
                {
                    using (Unimake.Business.DFe.Servicos.NFSe.ConsultarNfsePorRps reserva = new Unimake.Business.DFe.Servicos.NFSe.ConsultarNfsePorRps(NFSeXmlDocument(NFSeConsulta("DPS", "infDPS", d.IdDPS)), config))
                    {
                        reserva.Executar();
                        retorno = reserva.RetornoWSString;
                        repo.RegistrarRetorno(d.Codigo, operacao, retorno);
                        // A reply that cannot be parsed, or has no chaveAcesso, leaves the key
                        // empty, which the next block treats as not found.
                        try { XElement encontrada = NFSeUtil.LerXml(retorno).Descendants().FirstOrDefault(e => e.Name.LocalName == "chaveAcesso"); if (encontrada != null) chave = encontrada.Value; }
                        catch { }
                    }
                }
                if (string.IsNullOrWhiteSpace(chave))
                {
                    bool semNota = false;
                    try
                    {
                        var erro = NFSeUtil.LerXml(retorno);
                        // E2404 counts only when the parsed reply's root is named temp and a leaf
                        // codigo element holds that code, ignoring letter case and surrounding
                        // spaces.
                        semNota = erro.Root != null && erro.Root.Name.LocalName == "temp" && erro.Descendants().Any(e => e.HasElements == false && e.Name.LocalName.Equals("codigo", StringComparison.OrdinalIgnoreCase) && e.Value.Trim().Equals("E2404", StringComparison.OrdinalIgnoreCase));
                    }
                    catch (System.Xml.XmlException) { }
                    // Releases the note for correction only when it was PROCESSANDO and has no
                    // stored NFS-e XML or number; in every other case the status stays as it was.
                    if (semNota && status == "PROCESSANDO" && string.IsNullOrWhiteSpace(d.XmlNFSe) && string.IsNullOrWhiteSpace(d.NumeroNFSe)) { status = "REJEITADA"; retorno += "\nE2404: a consulta não localizou NFS-e para esta DPS. Registro liberado para correção. Gere novamente o XML antes de emitir."; }
                    else retorno += "\nA consulta não confirmou uma chave. A situação anterior foi preservada; não há reenvio automático.";
                }
                else
                {
                    // Uses its own Configuracao for NFSeConsultarNfse. The query Id is NFS plus
                    // the key, the same prefix that NFSeConferirAutorizada strips.
                    using (var consulta = new Unimake.Business.DFe.Servicos.NFSe.ConsultarNfse(NFSeXmlDocument(NFSeConsulta("NFSe", "infNFSe", "NFS" + chave)), NFSeConfiguracao(d, Unimake.Business.DFe.Servicos.Servico.NFSeConsultarNfse)))
                    {
                        consulta.Executar();
                        retorno += "\n" + consulta.RetornoWSString;
                        var autorizada = NFSeExtrairAutorizada(consulta.RetornoWSString);
                        if (autorizada != null)
                        {
                            string c, n;
                            NFSeConferirAutorizada(d, autorizada, out c, out n);
                            xml = autorizada; chave = c; numero = n;
                            // A note in CANCELANDO keeps that status, so finding the authorised
                            // note does not undo a pending cancellation request.
                            if (status != "CANCELANDO") status = "ENVIADA";
                        }
                    }
                    XNamespace ns = "http://www.sped.fazenda.gov.br/nfse";
                    // Asks for tipoEvento 101101, sequence 1, of this key;
                    // NFSeCancelamentoConfirmado expects the same type and sequence in the event
                    // Id.
                    string pedido = new XElement(ns + "consPedRegEvento", new XAttribute("versao", "1.01"),
                        new XElement(ns + "infConsPedRegEvento", new XElement(ns + "chNFSe", chave), new XElement(ns + "tipoEvento", "101101"), new XElement(ns + "numSeqEvento", "1"))).ToString();
                    string eventos;
                    bool disponivel = NFSeConsultarEventoCompativel(d, pedido, out eventos);
                    retorno += "\n" + eventos;
                    // CANCELADA is set only when the event query actually ran and its reply proves
                    // the event; the whole event reply is stored as protocolo.
                    if (disponivel && NFSeCancelamentoConfirmado(eventos, chave)) { status = "CANCELADA"; protocolo = eventos; }
                }
            }
            catch (System.Exception ex) { retorno += "\nConsulta: " + ex.Message; }
            finally { repo.Concluir(codigoEmpresa, codigoNFSe, operacao, status, retorno, xml, string.IsNullOrWhiteSpace(chave) ? null : chave, numero, protocolo, null); }
            return repo.Carregar(codigoEmpresa, codigoNFSe);
        }
        /// <summary>
        /// Looks for an evento whose Id is e + key + 101101001 and whose infPedReg repeats the key,
        /// has a one-character cMotivo and has an xMotivo. For a key K, the Id must read
        /// eK101101001. Any parse failure means not confirmed.
        /// </summary>
        private static bool NFSeCancelamentoConfirmado(string retorno, string chave)
        {
            XNamespace ns = "http://www.sped.fazenda.gov.br/nfse";
            try
            {
                var doc = NFSeUtil.LerXml(retorno);
                return doc.Descendants(ns + "evento").Any(ev => (string)ev.Attribute("Id") == "e" + chave + "101101001" && ev.Element(ns + "infPedReg") != null && ev.Element(ns + "infPedReg").Element(ns + "chNFSe") != null && (string)ev.Element(ns + "infPedReg").Element(ns + "chNFSe") == chave && ev.Element(ns + "infPedReg").Element(ns + "cMotivo") != null && ((string)ev.Element(ns + "infPedReg").Element(ns + "cMotivo")).Length == 1 && ev.Element(ns + "infPedReg").Element(ns + "xMotivo") != null);
            }
            catch { return false; }
        }
    }
}
