/*
 * Validates a request, returning overall success and filling a list of messages.
 */
using System.Collections.Generic;

namespace SeedKeyClientLibrary.Validation
{
    public interface IValidator<T>
   {
      bool validateRequest(T request,out List<string> msg);
   }
}
