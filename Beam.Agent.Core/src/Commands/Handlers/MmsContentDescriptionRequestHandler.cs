/*
 * Answers a request for the content descriptions of an MMS message. It fetches the list from
 * IMmsReader and writes it back, tagged with the request's CommandId. A null list is reported as a
 * failed operation. An exception is handled by the base class, whose error reply this class marks
 * as failed unless permissions were missing.
 */
using Beam.Agent.Core.Connection.Bluetooth;
using Beam.Agent.Core.SmsHandler;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Commands.Mms;
using Beam.Common.Core.Logs;
using System.Threading.Tasks;

namespace Beam.Agent.Core.Commands.Handlers
{
	public class MmsContentDescriptionRequestHandler : AgentCommandHandlerBase<MmsContentDescriptionResponse>
	{
		private readonly IMmsReader _mmsReader;
		private readonly IAgentConnectionManager _connectionManager;

		public MmsContentDescriptionRequestHandler(IMmsReader mmsReader, IAgentConnectionManager connectionManager, ILogger logger, IAgentApplicationSettings settings)
			:base(logger,connectionManager, settings)
		{
			_mmsReader = mmsReader;
			_connectionManager = connectionManager;
		}

		public override bool CanExecute(Packet packet)
		{
			return packet is MmsContentDescriptionRequest;
		}

		/// <summary>
		/// A reply for a failure other than missing permissions marks the operation failed, so
		/// the client does not take it for an empty result.
		/// </summary>
		protected override MmsContentDescriptionResponse GetDefaultResponseOnError(Packet packet, bool noPermissions)
		{
			var response = base.GetDefaultResponseOnError(packet, noPermissions);
			response.OperationFailed = !noPermissions;
			return response;
		}

		protected override async Task OnExecute(Packet packet)
		{
			var request = (MmsContentDescriptionRequest)packet;
			// This read is synchronous. Only a null list counts as failure; an empty list is sent
			// as a success.
			var list = _mmsReader.GetMmsContentDescriptions(request.MessageId);
			await _connectionManager.WriteCommand(new MmsContentDescriptionResponse
			{
				RequestId = packet.CommandId,
				OperationFailed = list == null,
				ContentList = list
			}).ConfigureAwait(false);
		}
	}
}
