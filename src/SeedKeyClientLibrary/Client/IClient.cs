/*
 * Contract for clients that validate a request and asynchronously return a typed response.
 */
using System.Threading.Tasks;

namespace SeedKeyClientLibrary.Client
{
	interface IClient<T, U>
	{
		Task<U> GetResponse(T request);
		bool IsRequestValid(T request);

	}
}
