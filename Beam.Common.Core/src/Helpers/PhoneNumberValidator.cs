/*
 * Checks phone numbers for a valid format and compares two numbers for equality. Validation cleans
 * the input first, then requires 3 to 15 characters made of digits with an optional leading plus.
 * Comparison uses libphonenumber matching for longer numbers and exact string equality for short
 * or unparseable ones.
 */
using System;
using System.Text.RegularExpressions;
using Beam.ClientSdk.Core.Helpers;
using PhoneNumbers;

namespace Beam.Common.Core.Helpers
{
    public class PhoneNumberValidator : IPhoneNumberValidator
    {
        /// <summary>
        /// Numbers shorter than this are compared as plain strings and never passed to
        /// libphonenumber.
        /// </summary>
        public const int PhoneNumberMinLength = 7;
        private const int MaxPhoneNumberLength = 15;
        private const int MinPhoneNumberLenght = 3;

        public static bool IsValid(string phoneNumber)
        {
            if (String.IsNullOrWhiteSpace(phoneNumber))
                return false;

            var cleanNumber = PhoneNumberCleaner.CleanupPhoneNumber(phoneNumber);
            // Length is checked on the cleaned string, and the pattern is anchored at both ends;
            // e.g. "+4912345" passes with 8 characters, while "12" fails the 3-character minimum.
            return LengthIsValid(cleanNumber.Length) && Regex.IsMatch(cleanNumber, @"\A(\+)?([\d])+\z");
        }

        public static bool IsEqualPhoneNumber (string phoneNumber1, string phoneNumber2)
        {
            // Short inputs skip parsing entirely; e.g. "12345" equals only "12345".
            if (phoneNumber1.Length < PhoneNumberMinLength || phoneNumber2.Length < PhoneNumberMinLength) 
            {
                return phoneNumber1 == phoneNumber2;
            }

            var phoneUtil = PhoneNumberUtil.GetInstance();
            var matchType = phoneUtil.IsNumberMatch (phoneNumber1, phoneNumber2);

            // Input libphonenumber cannot parse falls back to exact string comparison.
            if (matchType == PhoneNumberUtil.MatchType.NOT_A_NUMBER)
            {
                return phoneNumber1 == phoneNumber2;
            }

            // Only exact, national-number and short national-number matches count as equal;
            // NO_MATCH gives false.
            return matchType == PhoneNumberUtil.MatchType.EXACT_MATCH ||
                   matchType == PhoneNumberUtil.MatchType.NSN_MATCH || 
                   matchType == PhoneNumberUtil.MatchType.SHORT_NSN_MATCH;
        }

        public bool PhoneNumberIsValid(string phoneNumber)
        {
            return IsValid(phoneNumber);
        }

        private static bool LengthIsValid(int phoneNumberLenght)
        {
            return phoneNumberLenght <= MaxPhoneNumberLength && phoneNumberLenght >= MinPhoneNumberLenght;
        }
    }
}
