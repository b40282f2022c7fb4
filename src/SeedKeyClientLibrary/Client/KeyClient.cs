/*
 * Requests a key for a seed from a remote service, authenticating with a bearer token. getKey runs
 * the base pipeline. IsRequestValid rejects seeds whose decoded bytes are all zero, and
 * BuildRequest fetches a token and posts the request as JSON to a per-OEM URL. ProcessResponse
 * returns the raw body as the key or throws on any non-200 status.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SeedKeyClientLibrary.Authentication;
using SeedKeyClientLibrary.Log;
using SeedKeyClientLibrary.Models;
using SeedKeyClientLibrary.Models.Request;
using SeedKeyClientLibrary.Models.Response;

namespace SeedKeyClientLibrary.Client
{
	public class KeyClient : ClientBase<KeyRequest, KeyResponse>, IClient<KeyRequest, KeyResponse>
	{
		private readonly Uri endpoint;
		private readonly HttpClient httpClient;
		private readonly IAuthenticationClient authClient;

		private readonly string errorMessage = " argument cannot be null";

		public KeyClient(Uri endpoint, HttpClient httpClient, ILogService logService, IAuthenticationClient authClient)
			: base(endpoint, httpClient, logService)
		{
			this.endpoint = endpoint ?? throw new ArgumentNullException("endpoint", "endpoint " + errorMessage);
			this.httpClient = httpClient ?? throw new ArgumentNullException("httpClient", "httpClient " + errorMessage);
			this.authClient = authClient ?? throw new ArgumentNullException("authClient", "authClient " + errorMessage);
		}

		protected override string ClientName => "Key Client";

		public async Task<KeyResponse> getKey(KeyRequest request)
		{

			return await base.GetResponse(request);
		}

		protected override async Task<HttpRequestMessage> BuildRequest(Uri endpoint, KeyRequest request)
		{
			Token authToken = await authClient.GetAuthentication();
			// A missing token switches off retries, so the request goes out a single time.
			if (authToken == null || authToken.Value == null)
				AllowRetry = false;
			var authTokenValue = authToken?.Value;

			var url = new UriBuilder(endpoint);
			// Example: an endpoint path of /api/keys/ with oemid X1 gives /api/keys/X1; oemid
			// itself is left out of the JSON body.
			url.Path = url.Path.TrimEnd('/') + "/" + request.oemid;


			var httpRequestMessage =
				 new HttpRequestMessage(HttpMethod.Post, url.Uri)
				 {
					 Headers =
							{
								 Authorization = new AuthenticationHeaderValue("bearer", authTokenValue),
							},
					 Content = new StringContent(JsonConvert.SerializeObject(request),
							Encoding.UTF8, "application/json")
				 };

			logService.Write("Request content for " + ClientName + "  is " + await httpRequestMessage.Content.ReadAsStringAsync());


			return httpRequestMessage;
		}

		protected override async Task<KeyResponse> ProcessResponse(HttpResponseMessage response)
		{
			logService.Write(String.Format("Response code for {0} is {1}. Response content is {2}", ClientName, (int)response.StatusCode, await response.Content.ReadAsStringAsync()));
			var result = await response.Content.ReadAsStringAsync();
			// Only 200 counts as success here, and the thrown exception is caught by the base, so
			// getKey returns null.
			if (response.StatusCode != System.Net.HttpStatusCode.OK)
			{
				if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
				{
					// The ID or Key is incorrect.  Clear the cached auth token.
					authClient.CachedToken = null;
				}
				throw new Exception(result);
			}
			
			return new KeyResponse() { key = result };
		}

		private static bool IsSeedValid(String seed)
		{
			// Throws for text that is not Base64, and this runs before the base try block, so the
			// exception reaches the caller of getKey.
			byte[] seedBytes = Convert.FromBase64String(seed);
			// True when at least one byte is non-zero; an empty seed decodes to no bytes and so is
			// rejected.
			return !Array.TrueForAll(seedBytes, b => (b == 0));
		}

		public override bool IsRequestValid(KeyRequest request) => IsSeedValid(request.seed);
	}

}
