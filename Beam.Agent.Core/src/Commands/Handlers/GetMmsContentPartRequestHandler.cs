/*
 * Answers a request for one MMS content part. It reads the part's bytes through IMmsReader,
 * records timing, content-type and size metrics, then writes a response that carries the bytes. A
 * null result from the reader is sent as a failed operation. Exceptions fall to the base class,
 * which builds its error reply through the override here.
 */
using Beam.Agent.Core.Connection.Bluetooth;
using Beam.Agent.Core.SmsHandler;
using Beam.Agent.Core.Utils;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Commands.Mms;
using Beam.Common.Core.Logs;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Beam.Agent.Core.Commands.Handlers
{
	public class GetMmsContentPartRequestHandler : AgentCommandHandlerBase<GetMmsContentPartResponse>
	{
		private readonly IMmsReader _mmsReader;
		private readonly IAgentConnectionManager _connectionManager;
		private readonly IMetrics _metrics;
		public GetMmsContentPartRequestHandler(IMmsReader mmsReader, IAgentConnectionManager connectionManager, ILogger logger, IMetrics metrics, IAgentApplicationSettings settings)
			: base(logger, connectionManager, settings)
		{
			_mmsReader = mmsReader;
			_connectionManager = connectionManager;
			_metrics = metrics;
		}

		public override bool CanExecute(Packet packet)
		{
			return packet is GetMmsContentPartRequest;
		}

		/// <summary>
		/// A reply for a failure other than missing permissions marks the operation failed, so
		/// the client does not take it for an empty result.
		/// </summary>
		protected override GetMmsContentPartResponse GetDefaultResponseOnError(Packet packet, bool noPermissions)
		{
			var response = base.GetDefaultResponseOnError(packet, noPermissions);
			response.OperationFailed = !noPermissions;
			return response;
		}

		protected override async Task OnExecute(Packet packet)
		{
			var request = (GetMmsContentPartRequest)packet;
			byte[] content = null;
			using (var opTracker = new OperationTimeTracker(_metrics, "get.mms.part"))
			{
				opTracker.AddMetric("content.type", request.ContentType);
				content = await _mmsReader.GetMmsContentPart(request.MessageId, request.PartId, request.ContentType, CancellationToken.None).ConfigureAwait(false);
				// Size is reported in whole kilobytes by integer division: 1500 bytes gives 1,
				// while 900 bytes or a null result gives 0.
				var sizeInKb = (content == null) ? 0 : content.Length/1024;
				opTracker.AddMetric("size", sizeInKb.ToString());
				// Reached only if the read did not throw; an exception leaves the tracker without
				// this mark when it is disposed.
				opTracker.MarkAsSuccessfull();
			}
			// The reply is written after the tracker's using block ends, so the write lies outside
			// the tracked operation.
			await _connectionManager.WriteCommand(new GetMmsContentPartResponse
			{
				RequestId = packet.CommandId,
				OperationFailed = content == null,
				Content = content
			}).ConfigureAwait(false);
		}
	}
}
