using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using SeedKeyClientLibrary.Authentication;
using SeedKeyClientLibrary.Client;
using SeedKeyClientLibrary.Models.Request;
using SeedKeyClientLibrary.Models.Response;
using SeedKeyClientLibrary.Validation;

namespace SeedKeyClient.Example
{
	class Program
	{
		static async Task<int> Main(string[] args)
		{
			if (args.Length != 10)
			{
				Console.WriteLine("Usage: TOKEN_URL KEY_URL CLIENT_ID CLIENT_SECRET OEMID SEED_BASE64 SEEDLENGTH SECURITYLEVEL VARIANT ALGORITHM");
				return 2;
			}
			KeyRequest request = new KeyRequest()
			{
				oemid = args[4],
				seed = args[5],
				seedlength = int.Parse(args[6]),
				securitylevel = int.Parse(args[7]),
				variant = args[8],
				algorithm = args[9]
			};
			if (!new KeyRequestValidator().validateRequest(request, out List<string> messages))
			{
				foreach (string message in messages)
					Console.WriteLine(message);
				return 1;
			}

			ConsoleLogService log = new ConsoleLogService();
			HttpClient httpClient = new HttpClient();
			SeedKeyAuthentication authentication = new SeedKeyAuthentication(new Uri(args[0]), httpClient, log, args[2], args[3]);
			KeyClient keyClient = new KeyClient(new Uri(args[1]), httpClient, log, authentication);
			KeyResponse response = await keyClient.getKey(request);
			Console.WriteLine(response == null ? "No key" : "Key: " + response.key);
			return response == null ? 1 : 0;
		}
	}
}
