/*
 * Strips punctuation from phone numbers. CleanupPhoneNumber removes the separator characters.
 * GetNormalizedPhoneNumber applies it only to non-blank inputs without letters and returns
 * anything else unchanged.
 */
namespace Beam.ClientSdk.Core.Helpers
{
	using System;
	using System.Text.RegularExpressions;

	public static class PhoneNumberCleaner
	{
		public static string CleanupPhoneNumber(string phoneNumber)
		{
			// Split yields empty pieces between adjacent separators, and the join drops them:
			// "(555) 123-4567" becomes "5551234567". A leading '+' is kept.
			var separators = new[] { '(', ')', '-', ' ', ',', '.' };
			if (phoneNumber == null)
			{
				throw new ArgumentNullException("PhoneNumber not valid");
			}

			return String.Join(String.Empty, phoneNumber.Split(separators));
		}

		public static string GetNormalizedPhoneNumber(string phoneNumber)
		{
			if (string.IsNullOrWhiteSpace(phoneNumber))
				return phoneNumber;

			var isAlphaNumber = Regex.IsMatch(phoneNumber, "[a-zA-Z]+");
			if (isAlphaNumber)
				return phoneNumber;

			return CleanupPhoneNumber(phoneNumber);
		}
	}
}
