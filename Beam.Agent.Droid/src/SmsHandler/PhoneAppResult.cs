namespace Beam.Agent.Droid.SmsHandler
{
    /// <summary>
    /// Result codes of the SMS_SENT broadcast other than Activity.Result.Ok; the values are
    /// Android's SmsManager RESULT_ERROR_* codes.
    /// </summary>
    public enum PhoneAppResult
    {
        ErrorGenericFailure = 1,
        ErrorRadioOff = 2,
        ErrorNullPdu = 3,
        ErrorNoService = 4
    }
}
