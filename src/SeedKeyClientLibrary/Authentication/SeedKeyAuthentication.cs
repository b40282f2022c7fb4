/*
 * Obtains OAuth client-credentials tokens and reuses a cached one until its JWT expiry passes.
 * GetAuthentication checks the cache first; when the token is missing or expired, the base
 * pipeline calls BuildRequest to post the ID and Key as a form, then ProcessResponse to parse the
 * JSON and refresh the cache.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SeedKeyClientLibrary.Client;
using SeedKeyClientLibrary.Log;
using SeedKeyClientLibrary.Models;

namespace SeedKeyClientLibrary.Authentication
{
	public class SeedKeyAuthentication : ClientBase<object, Token>, IAuthenticationClient
	{
		private String ID;
		private String Key;
		protected override string ClientName => "SeedKey Authentication Client";
		/// <summary>
		/// Static, so every instance shares one cached token whatever ID and Key it was built with.
		/// </summary>
		private static Token sCachedToken
		{
			get;
			set;
		}

		public Token CachedToken
		{
			get
			{
				return sCachedToken;
			}
			set
			{
				sCachedToken = value;
			}
		}
		/// <summary>
		/// Added to the current time in IsTokenValid, so a token counts as valid while its expiry
		/// is later than one minute before now.
		/// </summary>
		private static readonly TimeSpan TokenBuffer = TimeSpan.FromMinutes(-1);

		public SeedKeyAuthentication(Uri Endpoint, HttpClient httpClient, ILogService logService, String ID, String Key)
			: base(Endpoint, httpClient, logService)
		{
			string errorMsg = " argument cannot be null or empty.";
			this.ID = (!String.IsNullOrEmpty(ID)) ? ID : throw new ArgumentNullException("ID", "ID " + errorMsg);
			this.Key = (!String.IsNullOrEmpty(Key)) ? Key : throw new ArgumentNullException("Key", "Key " + errorMsg);

		}

		
		public async Task<Token> GetAuthentication()
		{
			logService.Write(ClientName + " GetAuthentication");
			if (CachedToken != null 
            && IsTokenValid(CachedToken.Value))
			{
				logService.WriteDebug("Valid cached token found");
				return CachedToken;
			}
			logService.WriteDebug("No cached token found - need to request new token");
			// The base method throws on a null request, so a placeholder object is passed, and
			// BuildRequest ignores it; on failure the base logs and returns null.
			return await base.GetResponse(new object());
		}

		


		protected override async Task<HttpRequestMessage> BuildRequest(Uri endpoint, object request)
		{
			Dictionary<string, string> form = new Dictionary<string, string>()
			{
				{"client_id", ID },
				{"client_secret", Key },
				{"grant_type", "client_credentials" },
			};
			logService.WriteDebug("Form:");
			foreach (var key in form.Keys)
			{
				if (String.Equals(key, "client_secret"))
				{
					logService.WriteDebug(key + ", *****");
				}
				else
				{
					logService.WriteDebug(key + ":" + form[key] + ")");
				}
			}

			HttpRequestMessage httpRequestMessage = new HttpRequestMessage
			{
				Method = HttpMethod.Post,
				RequestUri = endpoint,
				Content = new FormUrlEncodedContent(form)
			};
			return httpRequestMessage;

		}

		protected override async Task<Token> ProcessResponse(HttpResponseMessage response)
		{
			logService.Write(String.Format("Response code for {0} is {1}", ClientName, (int)response.StatusCode));
			var content = await response.Content.ReadAsStringAsync();
			// The body is parsed even for error statuses, so a token with a null Value can come
			// back; it is cached only on a success status.
			var token = JsonConvert.DeserializeObject<Token>(content);
			if (token != null && response.IsSuccessStatusCode)
				CachedToken = token;
			return token;
		}

		private static bool IsTokenValid(string token)
		{
			JwtSecurityToken securityToken;
			// A value that cannot be parsed as a JWT is treated as expired.
			try
			{
				securityToken = new JwtSecurityToken(token);
			}
			catch (Exception)
			{
				return false;
			}

			return securityToken.ValidTo > DateTime.UtcNow.Add(TokenBuffer);
		}
	}
}
