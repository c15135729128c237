/*
 * Holds the separators used for joined phone number lists and maps raw integer SMS types onto
 * SmsType.
 */
using System;
using Beam.Common.Core.Sms;

namespace Beam.Common.Core.Helpers
{
    public class CommonSmsConstants
    {
        public const string PhoneNumberSplitter = "; ";

        public const string TrimmedPhoneNumberSplitter = ";"; 

        public static SmsType GetCorrectSmsType (int type)
        {
            // Integers with no matching SmsType member fall back to Inbox instead of becoming an
            // undefined enum value.
            if (!Enum.IsDefined (typeof(SmsType), type))
            {
                return SmsType.Inbox;
            }

            return (SmsType)type;
        }
    }
}
