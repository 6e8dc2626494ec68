/*
 * Checks CieloPixCobrancaProvider's validation before any request: credentials are required when
 * it is built, and a charge needs a Pix key, a positive expiration and an amount in comma-decimal
 * form; a service that cannot be reached surfaces as InvalidOperationException.
 */
using System;
using System.Threading.Tasks;
using Principal.Classes;
using Xunit;

namespace Principal.Tests
{
    public class CieloPixCobrancaProviderTests
    {
        /// <summary>
        /// Complete credentials for tests that must get past the constructor.
        /// </summary>
        static PixCredenciaisApi Credenciais() => new PixCredenciaisApi { ClientId = "id", ClientSecret = "segredo", ChavePix = "chave@loja.com.br" };

        [Fact]
        public void ExigeClientIdEClientSecret()
        {
            // A whitespace ClientId counts as missing.
            var ex = Assert.Throws<InvalidOperationException>(() => new CieloPixCobrancaProvider(new PixCredenciaisApi { ClientId = " ", ClientSecret = "x" }));
            Assert.Contains("Client ID", ex.Message);
        }

        [Fact]
        public async Task RecusaCobrancaSemChaveExpiracaoOuValorValidos()
        {
            using (var cielo = new CieloPixCobrancaProvider(new PixCredenciaisApi { ClientId = "id", ClientSecret = "segredo" }))
                Assert.Contains("chave Pix", (await Assert.ThrowsAsync<InvalidOperationException>(() => cielo.CriarCobrancaImediata(new PixCobrancaRequestApi { Expiracao = 60, Valor = "2,00" }))).Message);
            using (var cielo = new CieloPixCobrancaProvider(Credenciais()))
            {
                Assert.Contains("expiração", (await Assert.ThrowsAsync<InvalidOperationException>(() => cielo.CriarCobrancaImediata(new PixCobrancaRequestApi { Expiracao = 0, Valor = "2,00" }))).Message);
                // Refused: point decimals after comma grouping, zero, three decimals and a
                // negative.
                foreach (string valor in new[] { "1,234.50", "0,00", "2,001", "-1" })
                    Assert.Contains("valor Pix", (await Assert.ThrowsAsync<InvalidOperationException>(() => cielo.CriarCobrancaImediata(new PixCobrancaRequestApi { Expiracao = 60, Valor = valor }))).Message);
                // An id this short is refused as an argument, not as an operation error.
                await Assert.ThrowsAsync<ArgumentException>(() => cielo.ConsultarCobrancaImediata("curto"));
            }
        }

        [Fact]
        public async Task ServicoInalcancavelViraInvalidOperationException()
        {
            using (var cielo = new CieloPixCobrancaProvider(Credenciais()))
            {
                // A well-formed amount passes validation, so the failure here comes from the
                // unreachable service.
                var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => cielo.CriarCobrancaImediata(new PixCobrancaRequestApi { Expiracao = 60, Valor = "1.234,50" }));
                Assert.Contains("Cielo", ex.Message);
            }
        }
    }
}
