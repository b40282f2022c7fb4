/*
 * Checks a KeyRequest field by field and collects one message per failed rule instead of stopping
 * at the first.
 */
using System;
using System.Collections.Generic;
using SeedKeyClientLibrary.Models.Request;

namespace SeedKeyClientLibrary.Validation
{
	public class KeyRequestValidator : IValidator<KeyRequest>
	{

		public bool validateRequest(KeyRequest request, out List<string> msg)
		{
			bool isValid = true;
			msg = new List<string>();
			if (request == null)
			{
				msg.Add("request cannot be null");
				// A null request is the one case that returns early, with a single message.
				return false;
			}

			if (request.seed == null)
			{
				msg.Add("seed cannot be null");
				isValid = false;
			}
			else
			{
								if(request.seed.Length == 0)
				{
					msg.Add("seed cannot be empty");
					isValid = false;
				}
				// Compares against the seed string's character count, e.g. seed "AAECAw==" needs
				// seedlength 8.
				if(request.seedlength != request.seed.Length)
				{
					msg.Add("seed should be equal to seed value length");
					isValid = false;
				}
			}
			// Null and empty both fail, though the message mentions only null.
			if (String.IsNullOrEmpty(request.variant))
			{
				msg.Add("variant cannot be null");
				isValid = false;
			}
			if (String.IsNullOrEmpty(request.algorithm))
			{
				msg.Add("algorithm cannot be null");
				isValid = false;
			}

			if (String.IsNullOrEmpty(request.oemid))
			{
				msg.Add("oemid cannot be null");
				isValid = false;
			}
			
			
			return isValid;
		}
	}
}
