/*
 * OAuth token response mapped from snake_case JSON; validity is judged from the JWT's own expiry,
 * not from Expires.
 */
using Newtonsoft.Json;

namespace SeedKeyClientLibrary.Models
{
   public class Token
   {
      [JsonProperty("access_token")]
      public string Value { get; set; }
      [JsonProperty("expires_in")]
      public int Expires { get; set; }
      [JsonProperty("token_type")]
      public string Type { get; set; }
   }
}
