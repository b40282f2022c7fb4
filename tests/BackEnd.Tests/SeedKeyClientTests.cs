/*
 * Tests SeedKeyAuthentication and KeyClient by sending their HttpClient through FakeSeedKeyServer,
 * which records each request with its body. The tests cover token caching and renewal, the bearer
 * header and key path, retries and token clearing on 401, and the request validator's messages.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SeedKeyClientLibrary.Authentication;
using SeedKeyClientLibrary.Client;
using SeedKeyClientLibrary.Log;
using SeedKeyClientLibrary.Models;
using SeedKeyClientLibrary.Models.Request;
using SeedKeyClientLibrary.Validation;
using Xunit;

namespace BackEnd.Tests
{
	public class SeedKeyClientTests
	{
		private readonly FakeSeedKeyServer server = new FakeSeedKeyServer();
		private readonly SeedKeyAuthentication authentication;
		private readonly KeyClient keyClient;

		public SeedKeyClientTests()
		{
			// Both clients share one handler, so Requests holds token and key calls in the order
			// they were made.
			HttpClient httpClient = new HttpClient(server);
			authentication = new SeedKeyAuthentication(new Uri("http://seedkey.test/token"), httpClient, new SilentLog(), "app-id", "app-secret");
			keyClient = new KeyClient(new Uri("http://seedkey.test/key"), httpClient, new SilentLog(), authentication);
			// Clears any token so each test starts without one, and its first call must go to
			// /token.
			authentication.CachedToken = null;
		}

		private static KeyRequest Request(string seed = "AQIDBA==")
		{
			// seedlength is set to the seed string's length, which the validator requires.
			return new KeyRequest() { seed = seed, seedlength = seed.Length, securitylevel = 1, variant = "V1", algorithm = "A1", oemid = "OEM1" };
		}

		[Fact]
		public async Task GetAuthentication_PostsClientCredentials_AndReusesTheTokenWhileValid()
		{
			Token first = await authentication.GetAuthentication();
			Token second = await authentication.GetAuthentication();

			// The second call reuses the cached token, so only one request reaches the server.
			Assert.Equal(first.Value, second.Value);
			var (request, body) = Assert.Single(server.Requests);
			Assert.Equal(HttpMethod.Post, request.Method);
			// Credentials are sent form-encoded with the client_credentials grant.
			Assert.Equal("client_id=app-id&client_secret=app-secret&grant_type=client_credentials", body);
		}

		[Fact]
		public async Task GetAuthentication_RenewsAnExpiredToken()
		{
			// This token expired ten minutes ago, so exactly one /token request must replace it.
			authentication.CachedToken = new Token() { Value = FakeSeedKeyServer.Jwt(DateTime.UtcNow.AddMinutes(-10)) };

			Token token = await authentication.GetAuthentication();

			Assert.Single(server.Requests);
			Assert.Equal(server.Issued, token.Value);
		}

		[Fact]
		public async Task getKey_PostsTheSeedWithTheBearerToken_ToTheOemPath()
		{
			var response = await keyClient.getKey(Request());

			// The handler answers with "KEY-" followed by the seed, which proves the seed reached
			// it unchanged.
			Assert.Equal("KEY-AQIDBA==", response.key);
			var (request, body) = server.Requests.Last();
			Assert.Equal("/key/OEM1", request.RequestUri.AbsolutePath);
			// The scheme is sent as lowercase "bearer" with the token last issued.
			Assert.Equal("bearer " + server.Issued, request.Headers.Authorization.ToString());
			Assert.Contains("\"seed\":\"AQIDBA==\"", body);
			// oemid goes into the URL path and is left out of the JSON body.
			Assert.DoesNotContain("oemid", body);
		}

		[Fact]
		public async Task getKey_Unauthorized_RetriesThenClearsTheCachedToken()
		{
			// Every key call is now refused with 401.
			server.KeyStatus = HttpStatusCode.Unauthorized;

			var response = await keyClient.getKey(Request());

			Assert.Null(response);
			Assert.Null(authentication.CachedToken);
			// The client tries MAX_RETRIES times, then returns null and drops the cached token.
			Assert.Equal(ClientBase<KeyRequest, object>.MAX_RETRIES, server.Requests.Count(r => r.Request.RequestUri.AbsolutePath == "/key/OEM1"));
		}

		[Fact]
		public async Task getKey_RefusesAnAllZeroSeed_WithoutARequest()
		{
			// This seed is refused before any request, not even a token fetch.
			Assert.Null(await keyClient.getKey(Request("AAAAAA==")));
			Assert.Empty(server.Requests);
		}

		[Fact]
		public void validateRequest_ListsWhatIsWrong()
		{
			KeyRequestValidator validator = new KeyRequestValidator();
			// The seed string has 8 characters but seedlength is 4. variant, algorithm and oemid
			// are null. Each fault gets one message, in the order the validator checks them.
			KeyRequest bad = new KeyRequest() { seed = "AQIDBA==", seedlength = 4 };

			Assert.True(validator.validateRequest(Request(), out List<string> none));
			Assert.Empty(none);
			Assert.False(validator.validateRequest(bad, out List<string> messages));
			Assert.Equal(new[] { "seed should be equal to seed value length", "variant cannot be null", "algorithm cannot be null", "oemid cannot be null" }, messages);
			// A null request yields only the null-request message.
			Assert.False(validator.validateRequest(null, out messages));
			Assert.Equal("request cannot be null", Assert.Single(messages));
		}

		// The token endpoint issues a JWT valid for an hour; the key endpoint answers KeyStatus with a key made from the seed.
		private class FakeSeedKeyServer : HttpMessageHandler
		{
			public List<(HttpRequestMessage Request, string Body)> Requests = new List<(HttpRequestMessage, string)>();
			public HttpStatusCode KeyStatus = HttpStatusCode.OK;
			/// <summary>
			/// The last token handed out, so tests can compare it with what the client sent or
			/// returned.
			/// </summary>
			public string Issued;

			/// <summary>
			/// Writes an unsigned token carrying only an expiry, which is enough for the client's
			/// validity check.
			/// </summary>
			public static string Jwt(DateTime expires)
			{
				return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(expires: expires));
			}

			protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
			{
				// Every request is recorded before it is answered, including refused ones.
				string body = await request.Content.ReadAsStringAsync();
				Requests.Add((request, body));
				if (request.RequestUri.AbsolutePath == "/token")
				{
					Issued = Jwt(DateTime.UtcNow.AddHours(1));
					return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("{\"access_token\":\"" + Issued + "\",\"expires_in\":3600,\"token_type\":\"Bearer\"}") };
				}
				// Reads the seed from the JSON body, so a body without "seed" would throw here.
				string seed = Newtonsoft.Json.Linq.JObject.Parse(body)["seed"].ToString();
				return new HttpResponseMessage(KeyStatus) { Content = new StringContent(KeyStatus == HttpStatusCode.OK ? "KEY-" + seed : "") };
			}
		}

		/// <summary>
		/// Discards every log call so the clients can be built without output.
		/// </summary>
		private class SilentLog : ILogService
		{
			public void Write(String Message) { }
			public void Write(String Message, LogLevel Level) { }
			public void Write(Exception ex) { }
			public void WriteDebug(String Message) { }
			public void WriteTrace(String Message) { }
			public void WriteError(String Message) { }
			public void WriteWarning(string Message) { }
		}
	}
}
