/*
 * Names four numeric message type codes stored for SMS rows in Android's message database.
 */
namespace Beam.Agent.Droid.SmsHandler
{
    public enum AndroidDatabaseSmsStates
    {
        Inbox = 1,
        Sent = 2,
        Failed = 5,
        Sending = 6
    }
}
