/*
 * Returns whether a given phone number string counts as valid.
 */
namespace Beam.Common.Core.Helpers
{
    public interface IPhoneNumberValidator
    {
        bool PhoneNumberIsValid(string phoneNumber);
    }
}
