/*
 * Shared HTTP request pipeline in which subclasses supply a name, build each request and turn the
 * final response into a result. GetResponse validates the request, sends up to MAX_RETRIES
 * attempts until a success status, and then processes the last response. It returns default when
 * validation fails or anything throws.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using SeedKeyClientLibrary.Log;

namespace SeedKeyClientLibrary.Client
{
	public abstract class ClientBase<T, U> : IClient<T, U>
	{
		protected readonly ILogService logService;
		private readonly Uri endpoint;
		private readonly HttpClient client;
		public const int MAX_RETRIES = 3;


		protected abstract string ClientName { get; }
		protected abstract Task<HttpRequestMessage> BuildRequest(Uri endpoint, T request);
		protected abstract Task<U> ProcessResponse(HttpResponseMessage response);
		protected bool AllowRetry = true;

		private string errorMessage = "argument cannot be null";

		public ClientBase(Uri Endpoint, HttpClient httpClient, ILogService logService)
		{
			endpoint = Endpoint ?? throw new ArgumentNullException("Endpoint", "Endpoint " + errorMessage);
			client = httpClient ?? throw new ArgumentNullException("httpClient", "httpClient " + errorMessage);
			this.logService = logService ?? throw new ArgumentNullException("logService", "logService " + errorMessage);
		}

		public virtual async Task<U> GetResponse(T request)
		{

			if (request == null)
			{
				throw new ArgumentNullException("request", "request " + errorMessage);
			}



			if (!IsRequestValid(request))
			{
				// Invalid requests make no HTTP call, and callers get default, which is null for
				// reference result types.
				return default;
			}

			logService.Write(ClientName + " GetResponse");

			U response = default;
			try
			{

				logService.WriteDebug(ClientName + " BuildRequest");


				// With retries allowed, three failed statuses in a row end the loop, and the third
				// failed response is still processed; an exception from SendAsync ends it at once
				// without retrying.
				var RetryLimit = AllowRetry ? MAX_RETRIES : 1;

				int count = 0;
				HttpResponseMessage httpresponse = null;

				do
				{
					logService.Write(String.Format("Attempt {0} for {1}", ++count, ClientName));
					// Rebuilt on every attempt because an HttpRequestMessage cannot be sent twice;
					// this also lets subclasses fetch credentials again between tries.
					var httpRequestMessage = await BuildRequest(endpoint, request);
					httpresponse = await client.SendAsync(httpRequestMessage);
					if (httpresponse != null && httpresponse.IsSuccessStatusCode)
					{
						logService.Write("Got Successful response for " + ClientName);
						break;
					}
					logService.Write("Request failed for " + ClientName);
				}
				while (AllowRetry && (count < RetryLimit));

				logService.WriteDebug(ClientName + " ProcessResponse");
				if (httpresponse == null)
				{
					throw new ArgumentNullException("httpresponse", "Null response recieved.");
				}

				response = await ProcessResponse(httpresponse);

			}
			catch (Exception ex)
			{
				// Any exception, including one from ProcessResponse, is swallowed here, so callers
				// see only the default result.
				logService.WriteError("Error Executing [" + ClientName + "]: [" + ex.Message + "]");
				logService.Write(ex);
			}
			return response;
		}




		public virtual bool IsRequestValid(T request) => true;

	}

}
