/*
 * Key request body serialized to JSON; oemid is ignored by the serializer and carried in the URL
 * instead.
 */
using Newtonsoft.Json;

namespace SeedKeyClientLibrary.Models.Request
{
	public class KeyRequest
	{
		public string seed { get; set; }
    public int seedlength { get; set; }
    public int securitylevel { get; set; }
    public string variant { get; set; }
    public string algorithm { get; set; }

		[JsonIgnore]
		public string oemid { get; set; }
	}

}
