/*
 * Holds the key service's raw response body as the key string.
 */
namespace SeedKeyClientLibrary.Models.Response
{
	public class KeyResponse
	{
		public string key { get; set; }
	}
}
