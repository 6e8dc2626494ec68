/*
 * Plain data classes shaped like the JSON of an OAuth token reply and an immediate Pix charge,
 * including its calendar, amount, key, location and copy-and-paste code. Their lowercase property
 * names mirror the JSON field names.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;

namespace Principal.Classes
{
	public class TokenFiserv
	{
		public string access_token { get; set; }

		public string token_type { get; set; }

		/// <summary>
		/// Token lifetime in seconds, as in the OAuth client-credentials reply.
		/// </summary>
		public int expires_in { get; set; }
	}

	public class CobrancaPIXFiserv
	{
		public string txid { get; set; }
		public string status { get; set; }
		public CalendarioFiserv calendario { get; set; }
		public ValorFiserv valor { get; set; }
		public string chave { get; set; }
		public LocFiserv loc { get; set; }
		public string pixCopiaECola { get; set; }
	}

	public class CalendarioFiserv
	{
		public DateTime criacao { get; set; }
		public int expiracao { get; set; }
	}

	public class ValorFiserv
	{
		/// <summary>
		/// Decimal keeps the charge amount exact.
		/// </summary>
		public decimal original { get; set; }
	}

	public class LocFiserv
	{
		public int id { get; set; }
		public string location { get; set; }
		public string tipoCob { get; set; }
	}

}
