/*
 * Self-test that sends MessageBody to PhoneNumber by handing a SendSmsRequest to the command
 * handler service. StartTest launches the send without awaiting it and returns
 * TestCompletionSource.Task. The test therefore finishes only when that source is completed
 * elsewhere; nothing in this class calls SetCompleted.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Beam.Agent.Core.Properties;
using Beam.Common.Core.Commands.Sms;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Services;
using Beam.Common.Core.Helpers;
using Beam.Common.Core;

namespace Beam.Agent.Core.SelfTest
{
    public class SendSmsVerification : TestItem
    {
        #region Fields

        private readonly ICommandHandlerService _commandHandlerService;

        #endregion

        #region ctor

        public SendSmsVerification(ILogger logger, ICommandHandlerService commandHandlerService, IMainThreadDispatcher dispatcher) : base(logger, dispatcher)
        {
            _commandHandlerService = commandHandlerService;
        }

        #endregion

        #region TestItem

        public override string Caption => Resources.SendSMSTest;

        public override string Anchor { get { return "send-sms-test"; } set {  } }

        public override int CancelInterval
        {
            get { return 20000; }
        }

        protected override string Tag { get { return "SendSmsVerification"; } }

        /// <summary>
        /// Only the two outcome flags are reported; this test has no per-folder details.
        /// </summary>
        public override List<KeyValuePair<string, string>> GetSerializedResult()
        {
            var item=new List<KeyValuePair<string, string>>();

            item.Add(new KeyValuePair<string, string>("send.sms.passed", Passed.ToString()));
            item.Add(new KeyValuePair<string, string>("send.sms.partlypassed", PartlyPassed.ToString()));

            return item;
        }

        protected override Task StartTest(CancellationToken token)
        {
            // Fire-and-forget: a fault goes to ContinueWithErrorHandling with this message and the
            // logger, and does not fault the returned task.
            DoSendSms(token).ContinueWithErrorHandling("SendSmsVerification -> Unexpected error when sending message", Logger);

            return TestCompletionSource.Task;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Virtual so a subclass can replace how the request is issued.
        /// </summary>
        protected virtual Task DoSendSms(CancellationToken token)
        {
            return Task.Run(() =>
            {
                // Fixed packet id for the self-test request, passed unchanged into SendSmsRequest.
                var packetId = -2;
                var request = new SendSmsRequest(packetId, PhoneNumber, MessageBody);
                _commandHandlerService.PackageReceived(request);
            }, token);
        }

        #endregion
    }
}
