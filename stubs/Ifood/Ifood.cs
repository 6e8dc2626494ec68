// Stand-in for the iFood merchant API client library (not served by any registry): only the
// members the program calls. It makes the real calls of the iFood merchant authentication API
// (form-encoded POSTs, JSON replies) against the base address of the setting "IfoodApiUrl",
// whose default is the public iFood merchant API.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MarketPlace
{
    public class GenericSimpleResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Json { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }

    public class GenericResult<T> : GenericSimpleResult
    {
        public T Result { get; set; }
    }
}

namespace Ifood.Domain
{
    public class userCodeResult
    {
        public string userCode { get; set; }
        public string authorizationCodeVerifier { get; set; }
        public string verificationUrl { get; set; }
        public string verificationUrlComplete { get; set; }
        public int expiresIn { get; set; }
    }

    public class token2
    {
        public string accessToken { get; set; }
        public string refreshToken { get; set; }
        public string type { get; set; }
        public int expiresIn { get; set; }
    }

    public class order
    {
    }
}

namespace Ifood.Service
{
    using Ifood.Domain;
    using MarketPlace;

    public class IfoodService
    {
        static readonly HttpClient cliente = new HttpClient();
        readonly string endereco = ConfigurationManager.AppSettings["IfoodApiUrl"] ?? "https://merchant-api.ifood.com.br/";

        static IfoodService()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        /// <summary>Starts the distributed authorization: a user code for the merchant to confirm.</summary>
        public GenericResult<userCodeResult> UserCode(string client_id)
        {
            return Enviar<userCodeResult>("authentication/v1.0/oauth/userCode", new Dictionary<string, string>
            {
                ["grantType"] = "client_credentials",
                ["clientId"] = client_id
            });
        }

        /// <summary>
        /// Access token: centralizado asks with the app's own credentials; otherwise the merchant's
        /// authorization code and verifier are exchanged, or, when refreshToken is given, renewed.
        /// </summary>
        public GenericResult<token2> OathToken(bool centralizado, string client_id, string client_secret, string authorizationCode = "", string authorizationCodeVerifier = "", string refreshToken = "")
        {
            var campos = new Dictionary<string, string> { ["clientId"] = client_id, ["clientSecret"] = client_secret };
            if (centralizado)
                campos["grantType"] = "client_credentials";
            else if (string.IsNullOrEmpty(refreshToken))
            {
                campos["grantType"] = "authorization_code";
                campos["authorizationCode"] = authorizationCode;
                campos["authorizationCodeVerifier"] = authorizationCodeVerifier;
            }
            else
            {
                campos["grantType"] = "refresh_token";
                campos["refreshToken"] = refreshToken;
            }
            return Enviar<token2>("authentication/v1.0/oauth/token", campos);
        }

        GenericResult<T> Enviar<T>(string caminho, Dictionary<string, string> campos)
        {
            var resultado = new GenericResult<T>();
            try
            {
                using (var resposta = cliente.PostAsync(new Uri(new Uri(endereco), caminho), new FormUrlEncodedContent(campos)).Result)
                {
                    resultado.StatusCode = resposta.StatusCode;
                    resultado.Json = resposta.Content.ReadAsStringAsync().Result;
                    if (resposta.StatusCode == HttpStatusCode.OK)
                    {
                        resultado.Result = JsonConvert.DeserializeObject<T>(resultado.Json);
                        resultado.Success = true;
                    }
                    else
                    {
                        string erro = "";
                        try { erro = (string)JObject.Parse(resultado.Json).SelectToken("error.message"); }
                        catch (JsonException) { }
                        resultado.Message = resposta.ReasonPhrase + " => " + erro;
                    }
                }
            }
            catch (Exception ex)
            {
                resultado.Message = (ex.InnerException ?? ex).Message;
            }
            return resultado;
        }
    }
}
