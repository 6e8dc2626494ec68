/*
 * Creates, queries and cancels immediate Pix charges over a REST API, using an OAuth
 * client-credentials token that is cached and shared across calls. The constructor picks
 * production or sandbox endpoints. In production only, it builds a client certificate from
 * separate certificate and private-key files by running OpenSSL. Every public operation goes
 * through EnviarPix, which checks the TXID, takes a bearer token from ObterToken, sends the
 * request and turns transport failures into InvalidOperationException. LerCobranca then parses the
 * reply and checks that it belongs to the requested TXID. Dispose releases both HTTP clients and
 * the certificate.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Principal.Classes
{
    public sealed class CieloPixCobrancaProvider : IPixCobrancaProvider, IDisposable
    {
        /// <summary>
        /// Kept for the life of the object: ObterToken reads the client id and secret on every
        /// refresh, and CriarCobrancaImediata falls back to its Pix key.
        /// </summary>
        private readonly PixCredenciaisApi credenciais;
        private readonly string urlToken;
        private readonly string urlPix;
        /// <summary>
        /// Token requests use their own client without a client certificate. Both clients disable
        /// redirects, so a 3xx reply fails the IsSuccessStatusCode check instead of being followed.
        /// </summary>
        private readonly HttpClient clienteToken;
        private readonly HttpClient clientePix;
        private readonly X509Certificate2 certificado;
        /// <summary>
        /// Single permit, so only one caller refreshes the token at a time and concurrent calls do
        /// not each request a new one.
        /// </summary>
        private readonly SemaphoreSlim travaToken = new SemaphoreSlim(1);
        private string token;
        /// <summary>
        /// Expiry is kept in UTC. MinValue together with a null token forces the first call to
        /// fetch a token.
        /// </summary>
        private DateTime tokenExpiraEm = DateTime.MinValue;

        public CieloPixCobrancaProvider(PixCredenciaisApi credenciais)
        {
            this.credenciais = credenciais;
            // Validated before any client or certificate is built, so a bad configuration fails at
            // construction.
            if (string.IsNullOrWhiteSpace(credenciais.ClientId) || string.IsNullOrWhiteSpace(credenciais.ClientSecret))
                throw new InvalidOperationException("Preencha o Client ID e o Client Secret da Cielo.");

            this.urlToken = credenciais.Producao
                ? "https://api2.cielo.com.br/v2/oauth/access-token"
                : "https://api2.cielo.com.br/sandbox/v2/oauth/access-token";
            this.urlPix = credenciais.Producao
                ? "https://api-mtls.cielo.com.br/cielo-pix/v1"
                : "https://api2.cielo.com.br/sandbox/cielo-pix/v1";

            // Sandbox runs without a client certificate. In that case certificado stays null and
            // the Pix handler gets none.
            if (credenciais.Producao)
                certificado = CarregarCertificado(credenciais.ArquivoCRT, credenciais.ArquivoKEY);

            var handlerPix = new HttpClientHandler { AllowAutoRedirect = false };
            if (certificado != null)
                handlerPix.ClientCertificates.Add(certificado);

            // When the 90-second timeout runs out, HttpClient throws TaskCanceledException, which
            // EnviarPix turns into a message about checking the TXID.
            clientePix = new HttpClient(handlerPix) { Timeout = TimeSpan.FromSeconds(90) };
            clienteToken = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(90) };
        }

        public async Task<PixCobrancaResponseApi> CriarCobrancaImediata(PixCobrancaRequestApi request)
        {
            // A key on the request overrides the configured one. Only when both are blank is the
            // call rejected.
            var chave = string.IsNullOrWhiteSpace(request.ChavePix) ? credenciais.ChavePix : request.ChavePix;
            if (string.IsNullOrWhiteSpace(chave))
                throw new InvalidOperationException("Preencha a chave Pix da Cielo.");
            if (request.Expiracao <= 0)
                throw new InvalidOperationException("Informe a expiração da cobrança Pix em segundos.");

            // A Guid in "N" format is 32 hex characters, which fits the 26–35 alphanumeric rule
            // that EnviarPix enforces. A TXID supplied by the caller is checked only there.
            var txId = string.IsNullOrWhiteSpace(request.TxId)
                ? Guid.NewGuid().ToString("N")
                : request.TxId;
            // The amount goes through FormatarValor, so "1.234,5" is sent as "1234.50". The key is
            // trimmed, while solicitacaoPagador is sent as given.
            var payload = new { calendario = new { expiracao = request.Expiracao }, valor = new { original = FormatarValor(request.Valor) }, chave = chave.Trim(), solicitacaoPagador = request.SolicitacaoPagador, };

            // PUT to /cob/{txid}, so the caller-chosen TXID identifies the charge.
            var resposta = await EnviarPix(HttpMethod.Put, txId, payload, "criar cobrança").ConfigureAwait(false);
            var cobranca = LerCobranca(resposta, txId);
            // A created charge with no copy-and-paste code is treated as a failure even though the
            // HTTP call succeeded.
            if (string.IsNullOrWhiteSpace(cobranca.PixCopiaECola))
                throw new InvalidOperationException($"A Cielo não retornou o Pix Copia e Cola da cobrança {txId}.");

            return cobranca;
        }

        public async Task<PixCobrancaResponseApi> ConsultarCobrancaImediata(string txId)
        {
            var resposta = await EnviarPix(HttpMethod.Get, txId, null, "consultar cobrança").ConfigureAwait(false);
            return LerCobranca(resposta, txId);
        }

        public async Task CancelarCobrancaImediata(string txId)
        {
            // Sends only the status change and discards the response body. A non-success HTTP
            // status still throws from EnviarPix.
            await EnviarPix(new HttpMethod("PATCH"), txId, new { status = "REMOVIDA_PELO_USUARIO_RECEBEDOR" }, "cancelar cobrança")
                .ConfigureAwait(false);
        }

        private async Task<string> ObterToken()
        {
            // The lock is held across the network call, so callers waiting here reuse the token
            // just fetched instead of requesting another.
            await travaToken.WaitAsync().ConfigureAwait(false);
            try
            {
                if (token != null && DateTime.UtcNow < tokenExpiraEm)
                    return token;

                using (var requisicao = new HttpRequestMessage(HttpMethod.Post, urlToken))
                {
                    // Basic credentials are the trimmed client id, a colon and the untrimmed
                    // secret, encoded in UTF-8 and then Base64.
                    var credencial = Encoding.UTF8.GetBytes(credenciais.ClientId.Trim() + ":" + credenciais.ClientSecret);
                    requisicao.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(credencial));
                    requisicao.Headers.Accept.ParseAdd("application/json");
                    requisicao.Content = Json(new { grant_type = "client_credentials" });

                    using (var resposta = await clienteToken.SendAsync(requisicao).ConfigureAwait(false))
                    {
                        if (!resposta.IsSuccessStatusCode)
                            throw new InvalidOperationException($"Cielo: falha ao obter token (HTTP {(int)resposta.StatusCode}).");

                        var json = LerJson(await resposta.Content.ReadAsStringAsync().ConfigureAwait(false), $"obtenção do token (HTTP {(int)resposta.StatusCode})");
                        token = (string)json["access_token"];
                        if (string.IsNullOrWhiteSpace(token))
                            throw new InvalidOperationException("Cielo: resposta do OAuth sem access_token.");

                        // If expires_in is missing or not numeric, segundos stays 0. For example,
                        // 3600 gives a 3570-second lifetime, while 20 or 0 gives an expiry of now,
                        // so the next call fetches again.
                        int.TryParse((string)json["expires_in"], out int segundos);
                        // Renova um pouco antes do vencimento para evitar requisições expirando durante o envio.
                        tokenExpiraEm = DateTime.UtcNow.AddSeconds(Math.Max(0, segundos - 30));
                        return token;
                    }
                }
            }
            finally
            {
                // Released in finally, so a failed token request does not leave later callers
                // blocked forever.
                travaToken.Release();
            }
        }

        private async Task<string> EnviarPix(HttpMethod metodo, string txId, object dados, string operacao)
        {
            // The TXID must be 26 to 35 ASCII letters or digits. It is appended to the URL path,
            // so nothing else can reach the path.
            if (string.IsNullOrEmpty(txId) || !Regex.IsMatch(txId, "\\A[a-zA-Z0-9]{26,35}\\z"))
                throw new ArgumentException("TXID inválido para a cobrança Pix Cielo.", nameof(txId));

            using (var requisicao = new HttpRequestMessage(metodo, urlPix + "/cob/" + txId))
            {
                requisicao.Headers.Accept.ParseAdd("application/json");
                // Only PUT and PATCH carry a body; GET passes null.
                if (dados != null) requisicao.Content = Json(dados);

                try
                {
                    // The token is fetched inside the try, so its timeouts and network errors are
                    // wrapped like those of the Pix call. Its own InvalidOperationException passes
                    // through unchanged.
                    var bearer = await ObterToken().ConfigureAwait(false);
                    requisicao.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
                    using (var resposta = await clientePix.SendAsync(requisicao).ConfigureAwait(false))
                    {
                        if (!resposta.IsSuccessStatusCode)
                            throw new InvalidOperationException($"Cielo: falha ao {operacao} (HTTP {(int)resposta.StatusCode}, TXID {txId}).");

                        return await resposta.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                }
                catch (TaskCanceledException erro)
                {
                    // A cancelled or timed-out request may still have reached the server, hence
                    // the advice to query the TXID before retrying a create.
                    throw new InvalidOperationException($"Cielo: requisição interrompida ao {operacao}. Consulte o TXID {txId} antes de tentar novamente.", erro);
                }
                catch (HttpRequestException erro)
                {
                    throw new InvalidOperationException($"Cielo: erro de comunicação ao {operacao} (TXID {txId}). Verifique a conexão e o certificado mTLS.", erro);
                }
            }
        }

        private static StringContent Json(object dados) => new StringContent(JsonConvert.SerializeObject(dados), Encoding.UTF8, "application/json");

        private static JObject LerJson(string resposta, string operacao)
        {
            // Only JsonException is translated, labelled with the operation so the message says
            // which call returned bad JSON.
            try { return JObject.Parse(resposta); }
            catch (JsonException erro) { throw new InvalidOperationException("Cielo: resposta inválida na " + operacao + ".", erro); }
        }

        private static PixCobrancaResponseApi LerCobranca(string resposta, string txIdEsperado)
        {
            var json = LerJson(resposta, "leitura da cobrança " + txIdEsperado);
            // txid and pixCopiaECola are looked up case-insensitively, while status and revisao
            // need exact key names.
            var txId = (string)json.GetValue("txid", StringComparison.OrdinalIgnoreCase);
            var status = (string)json["status"];
            // A reply for another TXID, or one without a status, is rejected rather than returned
            // as the requested charge.
            if (!string.Equals(txId, txIdEsperado, StringComparison.Ordinal) || string.IsNullOrWhiteSpace(status))
                throw new InvalidOperationException($"Cielo: resposta sem status ou com TXID diferente de {txIdEsperado}.");

            // An accented "CONCLUÍDA" status is mapped to "CONCLUIDA", and other statuses pass
            // through. A missing revisao becomes 0, and the raw JSON is kept.
            return new PixCobrancaResponseApi
            {
                TxId = txId,
                Status = status == "CONCLUÍDA" ? "CONCLUIDA" : status,
                PixCopiaECola = (string)json.GetValue("pixCopiaECola", StringComparison.OrdinalIgnoreCase),
                Revisao = (int?)json["revisao"] ?? 0,
                JsonOriginal = resposta
            };
        }

        /// <summary>
        /// A comma selects pt-BR parsing: either plain digits or dot-grouped thousands, then a
        /// comma and 1–2 decimals. Otherwise digits with an optional dot and 1–2 decimals are
        /// allowed. "1.234,5" gives "1234.50" and "10" gives "10.00". "1,234.56", null and zero are
        /// all rejected.
        /// </summary>
        private static string FormatarValor(string valor)
        {
            var original = (valor ?? string.Empty).Trim();
            var usaVirgulaDecimal = original.Contains(",");
            var cultura = usaVirgulaDecimal
                ? CultureInfo.GetCultureInfo("pt-BR")
                : CultureInfo.InvariantCulture;
            var padrao = usaVirgulaDecimal
                ? "\\A(?:[0-9]+|[0-9]{1,3}(?:\\.[0-9]{3})+),[0-9]{1,2}\\z"
                : "\\A[0-9]+(?:\\.[0-9]{1,2})?\\z";

            if (!Regex.IsMatch(original, padrao) ||
                !decimal.TryParse(original, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, cultura, out decimal numero) ||
                numero <= 0)
                throw new InvalidOperationException("Informe um valor Pix Cielo válido com até duas casas decimais.");

            return numero.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static X509Certificate2 CarregarCertificado(string arquivoCertificado, string arquivoChave)
        {
            if (!File.Exists(arquivoCertificado) || !File.Exists(arquivoChave))
                throw new InvalidOperationException("Confira os arquivos de certificado e chave privada da Cielo no cadastro Pix.");
            if (!File.Exists("C:\\ObvaNo\\OpenSSL\\openssl.exe"))
                throw new InvalidOperationException("OpenSSL da ObvaNo não encontrado: C:\\ObvaNo\\OpenSSL\\openssl.exe");

            // A senha gerada evita gravar uma senha fixa e permite converter o certificado sem interação.
            var senhaPfx = Guid.NewGuid().ToString("N");
            // Full paths are quoted so directories with spaces survive as single OpenSSL
            // arguments.
            var arquivos = "-in \"" + Path.GetFullPath(arquivoCertificado) + "\" -inkey \"" + Path.GetFullPath(arquivoChave) + "\"";
            // The key is read with an empty passphrase. The PKCS#12 password comes from stdin, and
            // since no output file is given, the PFX bytes go to stdout.
            var startInfo = new ProcessStartInfo
            {
                FileName = "C:\\ObvaNo\\OpenSSL\\openssl.exe",
                Arguments = "pkcs12 -export " + arquivos + " -passin pass: -passout stdin",
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            using (var processo = Process.Start(startInfo))
            using (var pfx = new MemoryStream())
            {
                // Stdout and stderr are drained before input is written and before waiting, so a
                // full pipe buffer cannot stall OpenSSL.
                var copiaSaida = processo.StandardOutput.BaseStream.CopyToAsync(pfx);
                var leituraErro = processo.StandardError.ReadToEndAsync();
                processo.StandardInput.WriteLine(senhaPfx);
                // Closing stdin after the password line ends OpenSSL's input.
                processo.StandardInput.Close();
                // Waits at most 30 seconds, then kills the process so construction does not hang.
                if (!processo.WaitForExit(30000))
                {
                    processo.Kill();
                    throw new InvalidOperationException("O OpenSSL excedeu o tempo ao carregar o certificado da Cielo.");
                }
                // Waits for the stdout copy to finish so pfx holds the complete output before its
                // length is checked.
                copiaSaida.GetAwaiter().GetResult();
                var erro = leituraErro.GetAwaiter().GetResult();
                if (processo.ExitCode != 0 || pfx.Length == 0)
                    throw new InvalidOperationException("Não foi possível combinar o certificado e a chave privada da Cielo. " + erro.Trim());

                var convertido = new X509Certificate2(
                    pfx.ToArray(),
                    senhaPfx,
                    X509KeyStorageFlags.UserKeySet);
                // A PFX without a usable private key cannot authenticate the mTLS connection, so
                // it is disposed and rejected.
                if (!convertido.HasPrivateKey)
                {
                    convertido.Dispose();
                    throw new InvalidOperationException("O certificado da Cielo foi carregado sem chave privada.");
                }
                return convertido;
            }
        }

        public void Dispose()
        {
            clientePix.Dispose();
            clienteToken.Dispose();
            // certificado is null in sandbox, hence the null-conditional call.
            certificado?.Dispose();
        }
    }
}
