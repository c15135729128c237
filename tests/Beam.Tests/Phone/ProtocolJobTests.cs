using System;
using System.IO;
using System.Linq;
using Beam.Common.Core.Commands.Connection;
using Beam.Common.Core.Commands.Handshake;
using Beam.Common.Core.Commands.Mms;
using Beam.Common.Core.Commands.Sms;
using Beam.Common.Core.Commands.Sync;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Sms;
using Microsoft.Data.Sqlite;
using PhoneStandIn;
using Xunit;

namespace Beam.Tests.Phone
{
    /// <summary>One phone, walked by its user to the startup screen with every permission allowed, shared by the protocol job tests.</summary>
    public sealed class ConnectedPhoneFixture : IDisposable
    {
        public ConnectedPhoneFixture()
        {
            Phone = PhoneProcess.StartAtStartupScreen();
            Store = new SmsStore(Path.Combine(Phone.DataFolder, SmsStore.FileName));
        }

        public PhoneProcess Phone { get; }

        /// <summary>The phone's own message store file, written the way the device's provider writes it.</summary>
        public SmsStore Store { get; }

        public void Dispose()
        {
            Phone.Dispose();
        }
    }

    /// <summary>The desktop client's jobs (PROTOCOL.md C1-C7, D) against the app on the phone, over its Bluetooth port.</summary>
    public class ProtocolJobTests : IClassFixture<ConnectedPhoneFixture>
    {
        private readonly PhoneProcess _phone;
        private readonly SmsStore _store;

        public ProtocolJobTests(ConnectedPhoneFixture fixture)
        {
            _phone = fixture.Phone;
            _store = fixture.Store;
        }

        [Fact]
        public void HandshakeConnectsACurrentClientAndRejectsAnOldOneOrAPhoneWithoutSmsPermissions()
        {
            using (var client = DesktopClient.Connect(_phone.Port))
            {
                var answer = client.RequestConnection("0.0.52");
                Assert.Equal(HandshakeState.ConnectionRequest, answer.State);
                Assert.Equal("0.0.52", answer.RequiredVersion);
                Assert.True(answer.PermissionsGranted);
                client.Send(HandshakeCommand.ConnectionGranted("", "TestClient"));
                _phone.WaitFor("TextView \"Connected\"");
                _phone.WaitForOutput("Toast: Connected to ");
            }

            using (var old = DesktopClient.Connect(_phone.Port))
            {
                var answer = old.RequestConnection("0.0.51");
                Assert.Equal(HandshakeState.ConnectionRejected, answer.State);
                Assert.True(answer.PermissionsGranted);
                PhoneProcess.WaitUntil(() => old.IsLost);
            }

            using var bare = PhoneProcess.Start();
            bare.AcceptPolicy();
            bare.WaitFor("Screen: StartupView");
            using var refused = DesktopClient.Connect(bare.Port);
            var rejection = refused.RequestConnection("0.0.60");
            Assert.Equal(HandshakeState.ConnectionRejected, rejection.State);
            Assert.False(rejection.PermissionsGranted);
            PhoneProcess.WaitUntil(() => refused.IsLost);
        }

        [Fact]
        public void PingIsAnsweredWithTheRequestsCommandId()
        {
            using var client = DesktopClient.ConnectAndHandshake(_phone.Port);
            var ping = new PingRequest();
            client.Send(ping);
            client.Receive<PingResponse>(r => r.RequestId == ping.CommandId);
        }

        [Fact]
        public void SyncListsTheThreadsAndReadsOneThreadFromTheLastSyncDate()
        {
            const string number = "+15550111";
            var day = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            _store.InsertSms(number, "old hello", 1, Millis(day), Millis(day), 1, 0);
            _store.InsertSms(number, "reply", 2, Millis(day.AddDays(2)), Millis(day.AddDays(2)), 1, null);
            _store.InsertMms(number, 1, null, "photo text", Millis(day.AddDays(4)) / 1000);
            var threadId = (int)_store.GetOrCreateThreadId(number);
            using var client = DesktopClient.ConnectAndHandshake(_phone.Port);

            var all = new SyncRequest();
            client.Send(all);
            var list = client.Receive<StartSyncResponse>(r => r.RequestId == all.CommandId);
            var thread = Assert.Single(list.Conversations, c => c.Id == threadId);
            Assert.Equal(number, thread.PhoneNumber);
            Assert.Equal(Millis(day.AddDays(4)), thread.LastMessageDateUnixTicks);

            // An MMS body is its text parts after a newline (MmsReader).
            Assert.Equal(new[] { "old hello", "reply", "\nphoto text" }, Bodies(client, new SyncRequest { ConversationId = threadId }));
            Assert.Equal(new[] { "reply", "\nphoto text" }, Bodies(client, new SyncRequest { ConversationId = threadId, LastSyncDate = day.AddDays(1) }));
        }

        [Fact]
        public void SendSmsStoresTheMessageAndAnswersEachOfTwoBackToBackRequests()
        {
            using var client = DesktopClient.ConnectAndHandshake(_phone.Port);
            var first = new SendSmsRequest(1, "+15550121", "first text");
            var second = new SendSmsRequest(2, "+15550122", "second text");
            client.Send(first);
            client.Send(second);

            foreach (var request in new[] { first, second })
            {
                var reply = client.Receive<SendSmsResponse>(r => r.RequestId == request.CommandId, 15);
                Assert.Equal((int)SmsState.Sent, reply.SendState);
                Assert.Equal(request.Recipient, reply.PhoneNumber);
                Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM sms WHERE type = 2 AND address = $a AND body = $b", request.Recipient, request.Body));
            }

            var status = client.Receive<SmsStatusChangedRequest>();
            Assert.Equal((int)SmsState.Sent, status.SendState);
        }

        [Fact]
        public void MmsPartsAreListedAndAPartsBytesAreReturned()
        {
            var picture = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            var mmsId = (int)_store.InsertMms("+15550141", 1, "subject", "see picture", SmsStore.Now / 1000, new[] { ("image/png", picture) });
            using var client = DesktopClient.ConnectAndHandshake(_phone.Port);

            var describe = new MmsContentDescriptionRequest(mmsId);
            client.Send(describe);
            var parts = client.Receive<MmsContentDescriptionResponse>(r => r.RequestId == describe.CommandId).ContentList;
            Assert.Equal(new[] { "text/plain", "image/png" }, parts.Select(p => p.ContentType));

            var get = new GetMmsContentPartRequest(mmsId, parts[1].PartId, "image/png");
            client.Send(get);
            Assert.Equal(picture, client.Receive<GetMmsContentPartResponse>(r => r.RequestId == get.CommandId).Content);
        }

        [Fact]
        public void AnIncomingSmsOrMmsIsPushedOnceEvenAfterLaterSends()
        {
            using var client = DesktopClient.ConnectAndHandshake(_phone.Port);
            var text = "hello " + Guid.NewGuid().ToString("N").Substring(0, 8);
            _phone.Send("sms +15550131 " + text);
            var pushed = client.Receive<SmsReceivedRequest>(r => r.Body == text);
            Assert.Equal("+15550131", pushed.PhoneNumber);

            foreach (var to in new[] { "+15550132", "+15550133" })
            {
                client.Send(new SendSmsRequest(3, to, "answer"));
                client.Receive<SmsStatusChangedRequest>(s => s.PhoneNumber == to, 15);
            }

            Assert.Equal(0, client.Count<SmsReceivedRequest>());

            // An MMS is pushed with its sender's number as stored and its body as MmsReader builds it, and its thread's sync lists it.
            var tracked = ServiceJobTests.Count(_phone.ReadData("appcenter.log"), "event mms.received");
            _phone.Send("mms +15550151 hello-mms");
            var mms = client.Receive<SmsReceivedRequest>(r => r.Body == "\nhello-mms");
            Assert.Equal("+15550151", mms.PhoneNumber);
            Assert.Contains("\nhello-mms", Bodies(client, new SyncRequest { ConversationId = (int)_store.GetOrCreateThreadId("+15550151") }));
            PhoneProcess.WaitUntil(() => ServiceJobTests.Count(_phone.ReadData("appcenter.log"), "event mms.received") == tracked + 1, 10);
            Assert.Equal(0, client.Count<SmsReceivedRequest>());
        }

        [Fact]
        public void AfterADisconnectRequestOrADroppedSocketTheNextClientConnects()
        {
            using (var leaving = DesktopClient.ConnectAndHandshake(_phone.Port))
            {
                leaving.Send(HandshakeCommand.DisconnectRequest());
                Assert.Equal(HandshakeState.DisconnectConfirmed, leaving.Receive<HandshakeCommand>(seconds: 10).State);
            }

            using (var dropping = DesktopClient.ConnectAndHandshake(_phone.Port))
            {
                // Drops the socket without a word.
            }

            using var next = DesktopClient.ConnectAndHandshake(_phone.Port);
            var ping = new PingRequest();
            next.Send(ping);
            next.Receive<PingResponse>(r => r.RequestId == ping.CommandId);
        }

        /// <summary>Unix milliseconds, as the provider stores dates.</summary>
        private static long Millis(DateTime time) => new DateTimeOffset(time).ToUnixTimeMilliseconds();

        /// <summary>Sends a conversation's SyncRequest and returns the bodies of the messages it gets back.</summary>
        private static string[] Bodies(DesktopClient client, SyncRequest request)
        {
            client.Send(request);
            var reply = client.Receive<SyncConversationResponse>(r => r.RequestId == request.CommandId);
            Assert.Equal(request.ConversationId, reply.Conversation.Id);
            return reply.Messages.Select(m => m.Body).ToArray();
        }

        /// <summary>Reads one number from the phone's message store; values bind to $a, $b, ...</summary>
        private long Scalar(string sql, params object[] values)
        {
            using var connection = new SqliteConnection("Data Source=" + _store.DatabasePath);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("$" + (char)('a' + i), values[i]);
            }

            return (long)command.ExecuteScalar();
        }
    }
}
