// Stand-in for the iFood merchant authentication service, which cannot be reached from here: a
// plain HTTP server on 127.0.0.1 with the distributed-authorization flow. Usage: IfoodApi <port>
//   POST /authentication/v1.0/oauth/userCode  clientId        -> userCode, verifier, verification URL
//   GET  /portal?codigo=<userCode>            the merchant's page: confirms and shows the authorization code
//   POST /authentication/v1.0/oauth/token     grantType=authorization_code (code + verifier),
//                                             refresh_token or client_credentials -> access and refresh tokens
// Wrong pairs and unknown codes get 401 with {"error":{"code","message"}}. State is kept in memory.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Web;

int porta = int.Parse(args[0]);
string endereco = "http://127.0.0.1:" + porta + "/";
var verificadores = new ConcurrentDictionary<string, string>();
var autorizacoes = new ConcurrentDictionary<string, string>();
var renovacoes = new ConcurrentDictionary<string, bool>();
var ouvinte = new HttpListener();
ouvinte.Prefixes.Add(endereco);
ouvinte.Start();
Console.WriteLine("iFood API stand-in em " + endereco);

string Aleatorio(int bytes) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

while (true)
{
    var contexto = ouvinte.GetContext();
    var pedido = contexto.Request;
    int status = 200;
    object corpo;
    string tipo = "application/json";
    var campos = pedido.HasEntityBody ? HttpUtility.ParseQueryString(new StreamReader(pedido.InputStream).ReadToEnd()) : new System.Collections.Specialized.NameValueCollection();
    string Campo(string nome) => campos[nome] ?? "";
    object Erro(int codigo, string mensagem) { status = codigo; return new { error = new { code = ((HttpStatusCode)codigo).ToString(), message = mensagem } }; }
    switch (pedido.HttpMethod + " " + pedido.Url.AbsolutePath)
    {
        case "POST /authentication/v1.0/oauth/userCode":
            if (Campo("clientId") == "") { corpo = Erro(400, "clientId is required"); break; }
            string userCode = Aleatorio(6).ToUpperInvariant().Replace("-", "X").Replace("_", "Y").Substring(0, 8);
            string verificador = Aleatorio(48);
            // Codes stay in memory until the process ends, although the response reports expiresIn
            // 600. The real service lets user codes expire.
            verificadores[userCode] = verificador;
            corpo = new { userCode, authorizationCodeVerifier = verificador, verificationUrl = endereco + "portal", verificationUrlComplete = endereco + "portal?codigo=" + userCode, expiresIn = 600 };
            break;
        case "GET /portal":
            {
                string codigo = pedido.QueryString["codigo"] ?? "";
                tipo = "text/html; charset=utf-8";
                if (!verificadores.ContainsKey(codigo)) { status = 404; corpo = "<html><body>Código não encontrado.</body></html>"; break; }
                string autorizacao = Aleatorio(9).ToUpperInvariant().Replace("-", "").Replace("_", "").Substring(0, 10);
                autorizacoes[autorizacao] = verificadores[codigo];
                corpo = "<html><body>Vínculo autorizado. Código de autorização: <b>" + autorizacao + "</b></body></html>";
                break;
            }
        case "POST /authentication/v1.0/oauth/token":
            {
                string concessao = Campo("grantType");
                if (Campo("clientId") == "" || Campo("clientSecret") == "") { corpo = Erro(400, "clientId and clientSecret are required"); break; }
                // Any non-empty clientId and clientSecret pass, and client_credentials is always
                // granted here. The real service checks the credentials against the registered
                // application.
                bool valido = concessao switch
                {
                    "authorization_code" => autorizacoes.TryGetValue(Campo("authorizationCode"), out var esperado) && esperado == Campo("authorizationCodeVerifier") && autorizacoes.TryRemove(Campo("authorizationCode"), out _),
                    "refresh_token" => renovacoes.TryRemove(Campo("refreshToken"), out _),
                    "client_credentials" => true,
                    _ => false
                };
                if (!valido) { corpo = Erro(401, "Invalid " + (concessao == "refresh_token" ? "refresh token" : "authorization code or verifier")); break; }
                string renovacao = Aleatorio(600);
                renovacoes[renovacao] = true;
                corpo = new { accessToken = "eyJ" + Aleatorio(1200), refreshToken = renovacao, type = "bearer", expiresIn = 21600 };
                break;
            }
        default:
            corpo = Erro(404, "Not found");
            break;
    }
    byte[] dados = Encoding.UTF8.GetBytes(corpo as string ?? JsonSerializer.Serialize(corpo));
    contexto.Response.StatusCode = status;
    contexto.Response.ContentType = tipo;
    contexto.Response.OutputStream.Write(dados);
    contexto.Response.Close();
}
