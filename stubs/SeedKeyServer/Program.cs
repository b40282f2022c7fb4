// Stand-in for the seed-key server (a sign-in service and a remote server that can't be had here).
// Start: dotnet run --project stubs/SeedKeyServer -- --urls http://127.0.0.1:5080 --ClientId ID --ClientSecret SECRET
// POST /token   form client_id, client_secret, grant_type=client_credentials. The id and secret given at start get
//               {access_token, expires_in, token_type}: a JWT signed with a key made at start, valid --TokenMinutes
//               (default 60); any other form gets 401.
// POST /key/{oemid}  JSON body with the base64 seed, bearer token. A missing, forged or expired token (past the
//               usual five minutes of clock skew) gets 401. The key, the body of the answer: each byte of the seed
//               XOR 0x5A, in base64.
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;

namespace SeedKeyServer
{
	public record KeyBody(string seed);

	public class Program
	{
		public static void Main(string[] args)
		{
			var app = WebApplication.CreateBuilder(args).Build();
			string clientId = app.Configuration["ClientId"] ?? throw new ArgumentException("--ClientId is required");
			string clientSecret = app.Configuration["ClientSecret"] ?? throw new ArgumentException("--ClientSecret is required");
			int minutes = app.Configuration.GetValue("TokenMinutes", 60);
			var signingKey = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));
			var handler = new JwtSecurityTokenHandler();

			app.MapPost("/token", async (HttpRequest request) =>
			{
				var form = await request.ReadFormAsync();
				if (form["client_id"] != clientId || form["client_secret"] != clientSecret || form["grant_type"] != "client_credentials")
					return Results.Unauthorized();
				string token = handler.CreateEncodedJwt(new SecurityTokenDescriptor
				{
					Subject = new System.Security.Claims.ClaimsIdentity(new[] { new System.Security.Claims.Claim("sub", clientId) }),
					Expires = DateTime.UtcNow.AddMinutes(minutes),
					SigningCredentials = new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256)
				});
				return Results.Json(new { access_token = token, expires_in = minutes * 60, token_type = "Bearer" });
			});

			app.MapPost("/key/{oemid}", (KeyBody body, HttpRequest request) =>
			{
				string[] authorization = request.Headers.Authorization.ToString().Split(' ');
				try
				{
					if (authorization.Length != 2 || !authorization[0].Equals("Bearer", StringComparison.OrdinalIgnoreCase))
						return Results.Unauthorized();
					handler.ValidateToken(authorization[1], new TokenValidationParameters
					{
						IssuerSigningKey = signingKey,
						ValidateIssuer = false,
						ValidateAudience = false
					}, out _);
				}
				catch (Exception)
				{
					return Results.Unauthorized();
				}
				byte[] key = Convert.FromBase64String(body.seed).Select(b => (byte)(b ^ 0x5A)).ToArray();
				return Results.Text(Convert.ToBase64String(key));
			});

			app.Run();
		}
	}
}
