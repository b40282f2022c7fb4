/*
 * Contract for obtaining a bearer token; the settable cached token lets callers discard it.
 */
using System.Threading.Tasks;
using  SeedKeyClientLibrary.Models;

namespace SeedKeyClientLibrary.Authentication
{
    public interface IAuthenticationClient
    {
         Task<Token> GetAuthentication();
         Token CachedToken { get; set; }
    }
}
