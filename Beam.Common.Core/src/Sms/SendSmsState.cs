namespace Beam.Common.Core.Sms
{
    /// <summary>
    /// Send states that only SendSmsResponse.SendState carries, next to the (int)SmsState values;
    /// negative, so they never collide with an SmsState member.
    /// </summary>
    public static class SendSmsState
    {
        public const int MissingSendPermission = -1;
    }
}
