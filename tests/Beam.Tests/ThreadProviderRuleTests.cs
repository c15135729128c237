using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Beam.Agent.Core;
using Beam.Agent.Core.SmsHandler;
using Beam.Agent.Core.SmsHandler.ConversationProviders;
using Beam.Agent.Droid.SmsHandler;
using Beam.Agent.Droid.SmsHandler.ConversationThreadProviders;
using Beam.Common.Core;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Sms;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Beam.Tests
{
    /// <summary>
    /// The order in which AgentSyncManager tries the thread providers, a thread's address, and the date selection
    /// ConversationProvider puts on a conversation's messages for a LastSyncDate.
    /// </summary>
    public class ThreadProviderRuleTests
    {
        private readonly List<string> _tried = new List<string>();
        private string _saved;

        [Fact]
        public async Task TheManufacturersFirstChoiceIsTriedFirstButASavedProviderGoesBeforeIt()
        {
            await Manager("samsung", new Generic(_tried), new Samsung(_tried)).GetConversations();
            Assert.Equal(new[] { "Samsung" }, _tried);

            _tried.Clear();
            _saved = typeof(Generic).ToString();
            await Manager("samsung", new Samsung(_tried), new Generic(_tried)).GetConversations();
            Assert.Equal(new[] { "Generic" }, _tried);
        }

        [Fact]
        public async Task AFailingProviderFallsBackToTheNextWhichIsSavedAndTriedFirstNextTime()
        {
            var manager = Manager("generic", new Failing(_tried), new Generic(_tried));

            var first = await manager.GetConversations();
            await manager.GetConversations();

            Assert.Equal(7, Assert.Single(first).Id);
            Assert.Equal(typeof(Generic).ToString(), _saved);
            Assert.Equal(new[] { "Failing", "Generic", "Generic" }, _tried);
        }

        [Fact]
        public async Task ALastSyncDateKeepsMessagesSentOrReceivedSinceThenWithMmsDatesInSeconds()
        {
            string selection = "unset";
            var resolver = Fake<IContentResolver>.Create((name, args) =>
            {
                if (name == "Query")
                {
                    selection = (string)args[2];
                }

                return null;
            });
            var provider = new ConversationProvider(Fake<ILogger>.Create(), resolver, new ConversationColumnNames(), null, null);
            await provider.GetConversation(5, null);
            Assert.Null(selection);

            var since = new DateTime(2020, 1, 2, 0, 0, 0, DateTimeKind.Unspecified);
            await provider.GetConversation(5, since);

            using var db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            var command = db.CreateCommand();
            command.CommandText = "CREATE TABLE m (body TEXT, date INTEGER, date_sent INTEGER, ct_t TEXT);"
                + "INSERT INTO m VALUES ('sms before', 1577836800000, 1577836800000, NULL), ('sms at', 1577923200000, 0, NULL),"
                + " ('sent late', 1577836800000, 1577923200001, NULL), ('mms after', 1578009600, 0, 'application/vnd.wap.multipart.related'),"
                + " ('mms before', 1577836800, 0, 'application/vnd.wap.multipart.related'), ('plain seconds', 1578009600, 0, 'text/plain');"
                + "SELECT body FROM m WHERE " + selection;
            var kept = new List<string>();
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    kept.Add(reader.GetString(0));
                }
            }

            Assert.Equal(new[] { "sms at", "sent late", "mms after" }, kept);
        }

        [Theory]
        [InlineData("3", "+15550100")]
        [InlineData(null, "")]
        public async Task AThreadWithoutAnAddressIsNamedByItsRecipientsCanonicalAddresses(string recipientIds, string address)
        {
            var resolver = Fake<IContentResolver>.Create((name, args) => ((string)args[0]).StartsWith("content://mms-sms/canonical-address/3")
                ? Row((string[])args[1], new Dictionary<string, string> { { "address", "+15550100" } })
                : Row((string[])args[1], new Dictionary<string, string> { { "recipient_ids", recipientIds } }));
            var uris = Fake<IContentUris>.Create((name, args) => args[0] + "/" + args[1]);
            var provider = new AboveV19ConversationThreadProvider(resolver, uris, Fake<IStringResourceProvider>.Create(),
                Fake<ILogger>.Create(), Fake<ISmsMmsColumnNames>.Create(), Fake<ISmsHelper>.Create());

            var thread = Assert.Single(await provider.GetConversationThreads());

            Assert.Equal(address, thread.Address);
        }

        /// <summary>A cursor over one row holding the values of the projection's columns; other columns read as null.</summary>
        private static IContentResolverCursor Row(string[] projection, Dictionary<string, string> values)
        {
            var position = -1;
            return Fake<IContentResolverCursor>.Create((name, args) =>
            {
                switch (name)
                {
                    case "MoveToFirst":
                    case "MoveToNext":
                        return ++position == 0;
                    case "GetColumnIndex":
                        return Array.IndexOf(projection, args[0]);
                    case "GetString":
                        // An index past the projection fails, as on Android.
                        return values.GetValueOrDefault(projection[(int)args[0]]);
                    default:
                        return null;
                }
            });
        }

        /// <summary>A sync manager of the manufacturer's phone over the providers, keeping its preferred provider in _saved.</summary>
        private AgentSyncManager Manager(string manufacturer, params IConversationThreadProvider[] providers)
        {
            var builder = Fake<IConversationThreadProviderBuilder>.Create((name, args) => providers.ToList());
            var phone = Fake<ICellPhone>.Create((name, args) => manufacturer);
            var settings = Fake<IAgentApplicationSettings>.Create((name, args) =>
            {
                if (name == "set_PreferredConversationThreadProvider")
                {
                    _saved = (string)args[0];
                }

                return name == "get_PreferredConversationThreadProvider" ? _saved : null;
            });
            return new AgentSyncManager(Fake<ILogger>.Create(), builder, null, phone, settings, Fake<IMetrics>.Create(), Fake<IMmsDownloadedTracker>.Create());
        }

        /// <summary>A provider for every phone that records its call in the list and serves one thread (id 7).</summary>
        private class Generic : IConversationThreadProvider
        {
            private readonly List<string> _tried;

            public Generic(List<string> tried)
            {
                _tried = tried;
            }

            public virtual List<string> FirstChoiceForManufacturers => new List<string>();

            public virtual Task<List<ConversationThread>> GetConversationThreads()
            {
                _tried.Add(GetType().Name);
                return Task.FromResult(new List<ConversationThread> { new ConversationThread { Id = 7 } });
            }

            public Task<ConversationThread> GetConversationThread(int conversationId)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>A provider that is Samsung phones' first choice.</summary>
        private sealed class Samsung : Generic
        {
            public Samsung(List<string> tried) : base(tried)
            {
            }

            public override List<string> FirstChoiceForManufacturers => new List<string> { "samsung" };
        }

        /// <summary>A provider whose read fails as a missing table does.</summary>
        private sealed class Failing : Generic
        {
            public Failing(List<string> tried) : base(tried)
            {
            }

            public override Task<List<ConversationThread>> GetConversationThreads()
            {
                base.GetConversationThreads();
                throw new OperationFailedException("no such table");
            }
        }
    }
}
