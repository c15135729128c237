/*
 * Describes one MMS part by id, content type and name, serialized by protobuf-net with fixed field
 * tags.
 */
namespace Beam.Common.Core.Mms
{
	using ProtoBuf;

	[ProtoContract]
	public class MmsContentItem
	{
		static MmsContentItem()
		{
			// Builds the protobuf-net serializer once, when the type is first used.
			Serializer.PrepareSerializer<MmsContentItem>();
		}

		[ProtoMember(1)]
		public int PartId { get; set; }
		[ProtoMember(2)]
		public string ContentType { get; set; }
		[ProtoMember(3)]
		public string PartName { get; set; }
	}
}
