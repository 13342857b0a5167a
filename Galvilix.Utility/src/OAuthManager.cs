using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Galvilix.Utility
{
	/// <summary>
	/// OAuth 1.0 request signing (RFC 5849): the signature base string of method, address and
	/// the oauth_ parameters with the address's own query, signed with the consumer secret and
	/// the token secret.
	/// </summary>
	public class OAuthManager
	{
		public enum SignatureTypes
		{
			HMACSHA1,
			PLAINTEXT
		}

		private const string UnreservedChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_.~";
		private static readonly Random mRandom = new Random();

		/// <summary>
		/// Percent-encodes as OAuth wants it: every byte outside the unreserved set, in upper-case hex.
		/// </summary>
		public static string UrlEncode(string value)
		{
			StringBuilder result = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(value ?? string.Empty))
			{
				if (UnreservedChars.IndexOf((char)b) >= 0)
					result.Append((char)b);
				else
					result.Append('%').Append(b.ToString("X2"));
			}
			return result.ToString();
		}

		public string GenerateTimeStamp()
		{
			return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
		}

		public string GenerateNonce()
		{
			lock (mRandom)
			{
				return mRandom.Next(123400, 9999999).ToString();
			}
		}

		/// <summary>
		/// Signs a request. normalizedUrl is the address without its query; normalizedParameters
		/// the sorted, encoded parameters (the query's and the oauth_ ones) to send with it.
		/// </summary>
		public string GenerateSignature(Uri url, string consumerKey, string consumerSecret, string token, string tokenSecret,
			string httpMethod, string timeStamp, string nonce, SignatureTypes signatureType,
			out string normalizedUrl, out string normalizedParameters)
		{
			List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
			System.Collections.Specialized.NameValueCollection query = HttpUtility.ParseQueryString(url.Query);
			foreach (string name in query)
			{
				if (name != null && !name.StartsWith("oauth_"))
					parameters.Add(new KeyValuePair<string, string>(name, query[name]));
			}
			parameters.Add(new KeyValuePair<string, string>("oauth_consumer_key", consumerKey));
			parameters.Add(new KeyValuePair<string, string>("oauth_nonce", nonce));
			parameters.Add(new KeyValuePair<string, string>("oauth_signature_method", signatureType == SignatureTypes.HMACSHA1 ? "HMAC-SHA1" : "PLAINTEXT"));
			parameters.Add(new KeyValuePair<string, string>("oauth_timestamp", timeStamp));
			parameters.Add(new KeyValuePair<string, string>("oauth_version", "1.0"));
			if (!string.IsNullOrEmpty(token))
				parameters.Add(new KeyValuePair<string, string>("oauth_token", token));
			parameters.Sort((a, b) => a.Key == b.Key ? string.CompareOrdinal(a.Value, b.Value) : string.CompareOrdinal(a.Key, b.Key));

			StringBuilder normalized = new StringBuilder();
			foreach (KeyValuePair<string, string> p in parameters)
			{
				if (normalized.Length > 0)
					normalized.Append('&');
				normalized.Append(UrlEncode(p.Key)).Append('=').Append(UrlEncode(p.Value));
			}
			normalizedParameters = normalized.ToString();
			normalizedUrl = url.GetLeftPart(UriPartial.Path);

			string key = UrlEncode(consumerSecret) + "&" + UrlEncode(tokenSecret);
			if (signatureType == SignatureTypes.PLAINTEXT)
				return key;
			string signatureBase = httpMethod.ToUpper() + "&" + UrlEncode(normalizedUrl) + "&" + UrlEncode(normalizedParameters);
			using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
			{
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
			}
		}
	}
}
