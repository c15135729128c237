/*
 * Decides whether two conversation addresses match, treating a ';' in an address as marking a
 * group of recipients.
 */
namespace Beam.Common.Core.Helpers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Beam.ClientSdk.Core.Helpers;

	public class ConversationValidator
	{
		public static bool IsEqualConversation(string localPhoneNumber, string remotePhoneNumber)
		{
			// Neither argument may be null, since Contains is called on both.
			var isLocalGroup = localPhoneNumber.Contains(";");
			var isRemoteGroup = remotePhoneNumber.Contains(";");
			if (isLocalGroup == false && isRemoteGroup == false)
				return PhoneNumberValidator.IsEqualPhoneNumber(PhoneNumberCleaner.GetNormalizedPhoneNumber(localPhoneNumber), PhoneNumberCleaner.GetNormalizedPhoneNumber(remotePhoneNumber));

			// A group address and a single number never match.
			if (isLocalGroup ^ isRemoteGroup)
				return false;

			// Normalizing strips separators but keeps ';'. So "555-1234; 555-9876" becomes
			// "5551234;5559876" and splits into ["5551234", "5559876"]. Blank pieces from a
			// trailing or doubled ';' are dropped.
			var remote = GetTrimmedNumbers(PhoneNumberCleaner.GetNormalizedPhoneNumber(remotePhoneNumber));
			var local = GetTrimmedNumbers(PhoneNumberCleaner.GetNormalizedPhoneNumber(localPhoneNumber));

			if (remote.Count != local.Count)
				return false;

			// Members are compared by position, so the same numbers listed in a different order
			// are checked as different pairs.
			for (int i = 0; i < remote.Count; i++)
			{
				if (!PhoneNumberValidator.IsEqualPhoneNumber(remote[i], local[i]))
					return false;
			}

			return true;
		}

		private static IList<string> GetTrimmedNumbers(string phoneNumber)
		{
			var splitted = phoneNumber.Split(";".ToCharArray());
			return splitted.Select(n => n.Trim()).Where(n => !string.IsNullOrWhiteSpace(n)).ToList();
		}
	}
}
