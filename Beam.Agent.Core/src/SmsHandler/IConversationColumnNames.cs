namespace Beam.Agent.Core.SmsHandler
{
    /// <summary>
    /// Column names used to read message rows from the platform message store.
    /// </summary>
    public interface IConversationColumnNames
    {
        /// <summary>
        /// Unique Identifier for object instance
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Address of the sender/recipient
        /// The value of PDU.GetOriginatingAddress
        /// </summary>
        string Address { get; }

        /// <summary>
        /// Contain the text of Sms Message
        /// </summary>
        string Body { get; }

        /// <summary>
        /// The date the message was received.
        /// Must present in all messages
        /// </summary>
        string Date { get; }

        /// <summary>
        /// The date that the sender sent the message, -1 if they didn't support sent date
        /// </summary>
        string DateSent { get; }

        /// <summary>
        /// Has the message been read?
        /// The value of PDU.MessageClass
        /// </summary>
        string Read { get; }

        /// <summary>
        /// The message type (MessageType.INBOX,  MessageType.SENT,  MessageType.FAILED, etc)
        /// </summary>
        string Type { get; }

        /// <summary>
        /// The type of the message
        /// </summary>
        string BaseMmsColumnContentType { get; }

        /// <summary>
        /// The subject of the message, if present.
        /// </summary>
        string Subject { get; }
    }
}
