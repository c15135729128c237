/*
 * Holds one conversation-list entry serialized by protobuf-net. The constructor maps raw fields
 * into it, and FormattedBody prefixes sent messages with a text shared by all instances.
 */
namespace Beam.Common.Core.Sms
{
	using Beam.Common.Core.Helpers;
	using ProtoBuf;

	[ProtoContract]
	public class ConversationThread
	{
		static ConversationThread()
		{
			Serializer.PrepareSerializer<ConversationThread>();
		}

		public ConversationThread()
		{
		}

		public ConversationThread(int id, string address, string body, long sentReceiveDateUnixTicks, int type, int read, bool isSms)
		{
			Id = id;
			Address = address;
			Body = body;
			// Name starts as the address until something replaces it with a display name.
			Name = address;
			// Only 1 counts as read; 0 or any other value gives false.
			IsRead = read == 1;
			Type = CommonSmsConstants.GetCorrectSmsType(type);
			IsSms = isSms;

			SentReceiveDateUnixTicks = sentReceiveDateUnixTicks;
		}

		/// <summary>
		/// Static and not a ProtoMember, so it is shared by every instance and is not serialized.
		/// </summary>
		public static string OutgoigSmsPrefix { get; set; }

		[ProtoMember(1)]
		public int Id { get; set; }

		[ProtoMember(2)]
		public string Address { get; set; }

		[ProtoMember(3)]
		public string Body { get; set; }

		[ProtoMember(4)]
		public long SentReceiveDateUnixTicks { get; set; }

		public string FormattedBody
		{
			get
			{
				if (Type == SmsType.Sent)
				{
					// With prefix "Me:" and body "Hi", a sent message reads "Me: Hi". A null
					// prefix formats as empty, leaving " Hi".
					return string.Format("{0} {1}", OutgoigSmsPrefix, Body);
				}

				return Body;
			}
		}

		[ProtoMember(6)]
		public string Name { get; set; }

		[ProtoMember(7)]
		public bool IsRead { get; set; }

		[ProtoMember(8)]
		public SmsType Type { get; set; }

		[ProtoMember(9)]
		public bool IsSms { get; set; }
	}
}
