/*
 * Drives ConfiguracaoIfood against the database and a local authorization portal: it loads row 1
 * of IfoodConfiguracao, generates a user code with link and verifier, then trades the
 * authorization code for a token that is stored back. NaTela builds a fresh screen for each test
 * and runs the steps on it, and its returned list is compared with the expected message texts in
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Principal.Ifood;
using Xunit;

namespace Principal.Tests
{
    public class ConfiguracaoIfoodTests
    {
        static List<string> NaTela(Action<ConfiguracaoIfood> passos, params object[] respostas) => Ui.NaTela(() => new ConfiguracaoIfood(), passos, respostas);

        static string Texto(ConfiguracaoIfood tela, string nome) => Ui.Campo<TextBox>(tela, nome).Text;
        static void Clicar(ConfiguracaoIfood tela, string botao) => Ui.Campo<Button>(tela, botao).PerformClick();

        /// <summary>The merchant opens the link in the iFood portal and reads the authorization code there.</summary>
        static string AutorizarNoPortal(string url)
        {
            // Takes the first bold word on the portal page as the code; with no match,
            // Groups[1].Value is an empty string.
            using (var cliente = new HttpClient())
                return Regex.Match(cliente.GetStringAsync(url).Result, "<b>(\\w+)</b>").Groups[1].Value;
        }

        [Fact]
        public void AbreComAConfiguracaoGravada()
        {
            // Seeds row 1 with known values; the stored generation time must appear in
            // day/month/year form.
            Banco.Valor("UPDATE IfoodConfiguracao SET URL = 'http://portal/x', Code = 'ABCD1234', CodeAutorizacao = 'AUT1', CodeVerificador = 'VER1', " +
                "RefreshToken = 'R1', Token = 'T1', Validade = '21600', DataHoraGeracaoToken = '2026-12-14 18:05:09' WHERE Codigo = 1");
            NaTela(tela =>
            {
                Assert.Equal(new[] { "http://portal/x", "ABCD1234", "AUT1", "VER1", "R1", "T1", "21600", "14/12/2026 18:05:09" },
                    new[] { "txbURL", "txbCode", "txbAutorizacao", "txbVerficadorAutorizacao", "txbRefreshToken", "txbToken", "txbValidade", "txbDataGeracao" }.Select(n => Texto(tela, n)));
            });
        }

        [Fact]
        public void GerarUserCodeMostraLinkCodigoEVerificadorOuRecusaCredencialVazia()
        {
            var mensagens = NaTela(tela =>
            {
                Ui.Campo<TextBox>(tela, "txbAutorizacao").Text = "antiga";
                Clicar(tela, "btnGerarUserCode");
                // The link carries the generated eight-character code as its only query value.
                Assert.Matches("^http://127.0.0.1:11436/portal\\?codigo=" + Texto(tela, "txbCode") + "$", Texto(tela, "txbURL"));
                Assert.Equal(8, Texto(tela, "txbCode").Length);
                Assert.True(Texto(tela, "txbVerficadorAutorizacao").Length > 40);
                // Generating a new code clears the previous authorization.
                Assert.Equal("", Texto(tela, "txbAutorizacao"));

                // With only the secret empty, its message appears; with both empty, only the
                // Client_ID message appears, so the id is checked first.
                Ui.Campo<TextBox>(tela, "txbClienteSecret").Text = "";
                Clicar(tela, "btnGerarUserCode");
                Ui.Campo<TextBox>(tela, "txbClienteID").Text = "";
                Clicar(tela, "btnGerarUserCode");
            });
            Assert.Equal(new[] { "Campo Client_Secret Obrigatório", "Campo Client_ID Obrigatório" }, mensagens);
        }

        [Fact]
        public void GerarTokenTrocaAAutorizacaoPeloTokenEGrava()
        {
            string token = null;
            var mensagens = NaTela(tela =>
            {
                // Without an authorization the screen refuses; a wrong one leaves txbToken empty
                // and reports the service's Unauthorized reply.
                Clicar(tela, "btnGerarToken");
                Clicar(tela, "btnGerarUserCode");
                Ui.Campo<TextBox>(tela, "txbAutorizacao").Text = "ERRADO";
                Clicar(tela, "btnGerarToken");
                Assert.Equal("", Texto(tela, "txbToken"));

                // The real code read from the portal yields a token with validity 21600, a refresh
                // token and today's generation date.
                Ui.Campo<TextBox>(tela, "txbAutorizacao").Text = AutorizarNoPortal(Texto(tela, "txbURL"));
                Clicar(tela, "btnGerarToken");
                token = Texto(tela, "txbToken");
                Assert.Equal("21600", Texto(tela, "txbValidade"));
                Assert.NotEqual("", Texto(tela, "txbRefreshToken"));
                Assert.StartsWith(DateTime.Today.ToString("dd/MM/yyyy"), Texto(tela, "txbDataGeracao"));
            });
            Assert.Equal(new[] { "Insira a autorização para continuar!", "Unauthorized => Invalid authorization code or verifier", "Alteração Realizado com Sucesso!" }, mensagens);
            // The token on screen must also be the one saved, along with its validity and a
            // generation time within the last five minutes.
            Assert.True(token.Length > 1500);
            Assert.Equal(token, Banco.Valor("SELECT Token FROM IfoodConfiguracao WHERE Codigo = 1"));
            Assert.Equal("21600", Banco.Valor("SELECT Validade FROM IfoodConfiguracao WHERE Codigo = 1"));
            Assert.NotNull(Banco.Valor("SELECT CodeVerificador FROM IfoodConfiguracao WHERE Codigo = 1 AND DataHoraGeracaoToken > DATEADD(MINUTE, -5, GETDATE())"));
        }
    }
}
