/*
 * Reads conversation lists and single conversations from the phone by trying each
 * conversation-thread provider in turn until one succeeds, and it remembers which provider worked.
 * The constructor sets the starting order. A provider marked as first choice for the phone's
 * manufacturer goes to the front, and then the provider saved in settings goes ahead of that. Both
 * read methods walk the list in this order and catch OperationFailedException to move on to the
 * next provider. On success they save the provider's type name and move it to the front, and
 * message times pass through the MMS download tracker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Beam.Agent.Core.Utils;
using Beam.Common.Core;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Sms;

namespace Beam.Agent.Core.SmsHandler
{
    public class AgentSyncManager : ISyncManager
    {
        private readonly ILogger _logger;
        private readonly IConversationProviderFactory _conversationProviderFactory;
        private readonly ICellPhone _cellPhone;
        private readonly IAgentApplicationSettings _settings;
        private readonly IMetrics _metrics;
        private readonly IMmsDownloadedTracker _mmsDownloadedTracker;
        /// <summary>
        /// Try order for both read methods, with index 0 tried first. The constructor reorders this
        /// list in place, and so does every success that changes the saved provider.
        /// </summary>
        private readonly List<IConversationThreadProvider> _conversationThreadProviders;

        public AgentSyncManager(ILogger logger, IConversationThreadProviderBuilder conversationThreadProviderBuilder, 
            IConversationProviderFactory conversationProviderFactory, ICellPhone cellPhone, IAgentApplicationSettings settings,
            Beam.Common.Core.Logs.IMetrics metrics, IMmsDownloadedTracker mmsDownloadedTracker)
        {
            _logger = logger;
            _conversationThreadProviders = conversationThreadProviderBuilder.GetProviderList();
            _conversationProviderFactory = conversationProviderFactory;
            _cellPhone = cellPhone;
            _settings = settings;
            _metrics = metrics;
            _mmsDownloadedTracker = mmsDownloadedTracker;

            // The saved-provider move runs second, so it wins over the manufacturer choice. For
            // example, start with [A, B, C], where C is first choice for the manufacturer and B is
            // saved. The first move gives [C, A, B] and the second gives [B, C, A].
            SortProviderByManufacturer();
            SetSavedConversationThreadProviderFirst();
        }        

        public async Task<List<ConversationDescription>> GetConversations()
        {
            using (var operationMetrics = new OperationTimeTracker(_metrics, "get.all.conversations.request"))
            {
                // Counts the providers that failed before a success. Only the first failure is
                // logged at Error level, and the count is reported as exceptions.count.
                var exceptionCount = 0;
                foreach (var conversationThreadProvider in _conversationThreadProviders)
                {
                    var isSuccessful = false;

                    try
                    {
                        _logger.Info("AgentSyncManager -> Trying to read all conversations with using '" +
                                     conversationThreadProvider.GetType().Name + "' provider");
                        var smsList = await conversationThreadProvider.GetConversationThreads().ConfigureAwait(false);
                        _logger.Info("AgentSyncManager -> Done reading conversations");

                        // Select is lazy, so the ToList at the return builds the list. Each
                        // last-message time passes through the tracker's GetCorrection on the way.
                        var convList =  smsList
                            .Select(t => new ConversationDescription
                            {
                                Id = t.Id,
                                PhoneNumber = t.Address,
                                LastMessageDateUnixTicks = _mmsDownloadedTracker.GetCorrection(t.Id, t.SentReceiveDateUnixTicks)
                            });
                        isSuccessful = true;

                        operationMetrics.AddMetric("conversation.count", smsList?.Count.ToString() ?? "0");
                        operationMetrics.AddMetric("exceptions.count", exceptionCount.ToString());

                        operationMetrics.MarkAsSuccessfull();
                        return convList.ToList();
                    }
                    catch (OperationFailedException ex)
                    {
                        _logger.Info("AgentSyncManager -> Unable to read data with selected provider, changing provider");
                        // Because of the post-increment, this is true only for the first failure
                        // in this call. Later providers' failures are logged at Info level only.
                        if (exceptionCount++ == 0)
                        {
                            var errorMessage =
                                "AgentSyncManager -> Exception on reading all conversation on the cell phone.";
                            if (HasProviderFromBefore())
                            {
                                errorMessage += " Successful provider from before: '" +
                                                _settings.PreferredConversationThreadProvider + "'";
                            }

                            _logger.Error(ex, errorMessage);
                        }
                    }
                    finally
                    {
                        // Reordering the list here doesn't disturb the foreach, because a
                        // successful attempt leaves the loop through its return without advancing
                        // the enumerator.
                        if (isSuccessful)
                        {
                            SetPreferredConversationThreadProvider(conversationThreadProvider);
                        }
                    }
                }

                // Reached when every provider threw OperationFailedException or the list is empty.
                // The tracker is disposed without MarkAsSuccessfull, and callers get null.
                _logger.Error(new OperationFailedException(),
                    "AgentSyncManager -> Failed to read a set of existed conversations. No providers found!");
                return null;
            }
        }

        private bool HasProviderFromBefore()
        {
            return !string.IsNullOrEmpty(_settings.PreferredConversationThreadProvider);
        }

        /// <summary>
        /// Messages always come from _conversationProviderFactory; the loop only switches which provider
        /// reads the thread details, so a message read failure is retried once for each provider.
        /// </summary>
        public async Task<Tuple<ConversationThread, List<PhoneSms>>> GetConversation(int conversationId, DateTime? lastSyncDate)
        {
            using (var operationMetrics = new OperationTimeTracker(_metrics, "get.conversation.request"))
            {
                var exceptionCount = 0;

                // Any stored MMS correction for this thread is removed here, before the reads,
                // whatever their outcome. A null result means all messages are requested, which
                // is.get.all.data records as true.
                var reqSentReceivedTime = _mmsDownloadedTracker.GetCorrectionAndClear(conversationId, lastSyncDate);
                operationMetrics.AddMetric("is.get.all.data", (!reqSentReceivedTime.HasValue).ToString().ToLower());

                foreach (var conversationThreadProvider in _conversationThreadProviders)
                {
                    var isSuccessful = false;

                    try
                    {
                        _logger.Info("AgentSyncManager -> Trying to read all messages and conversation details with using '" +
                                     conversationThreadProvider.GetType().Name + "' provider");

                        // Both this read and the thread-details read below must succeed for the
                        // attempt to count. If either throws OperationFailedException, the loop
                        // moves to the next thread provider.
                        var smsList = await _conversationProviderFactory.Get().GetConversation(conversationId, reqSentReceivedTime)
                            .ConfigureAwait(false);
                        _logger.Info("AgentSyncManager -> Done reading messages. Start reading conversation details.");

                        var ct = await conversationThreadProvider.GetConversationThread(conversationId)
                            .ConfigureAwait(false);
                        _logger.Info("AgentSyncManager -> Done reading conversation details");

                        isSuccessful = true;

                        operationMetrics.AddMetric("messages.count", smsList?.Count.ToString() ?? "0");
                        operationMetrics.AddMetric("exceptions.count", exceptionCount.ToString());

                        operationMetrics.MarkAsSuccessfull();
                        return new Tuple<ConversationThread, List<PhoneSms>>(ct, smsList);
                    }
                    catch (OperationFailedException ex)
                    {
                        _logger.Info("AgentSyncManager -> Unable to read data with selected provider, changing provider");

                        if (exceptionCount++ == 0)
                        {
                            var errorMessage =
                                "AgentSyncManager -> Exception on reading conversation on the cell phone.";
                            if (HasProviderFromBefore())
                            {
                                errorMessage += " Successful provider from before: '" +
                                                _settings.PreferredConversationThreadProvider + "'";
                            }

                            _logger.Error(ex, errorMessage);
                        }
                    }
                    finally
                    {
                        if (isSuccessful)
                        {
                            SetPreferredConversationThreadProvider(conversationThreadProvider);
                        }
                    }
                }

                _logger.Error(new OperationFailedException(),
                              "AgentSyncManager -> Failed to read detailed information about conversation and messages. No providers found!");
                return null;
            }
        }

        private void SortProviderByManufacturer()
        {
            var manufacturer = _cellPhone.Manufacturer;

            // Only the first provider that lists this manufacturer is moved. If none matches, the
            // builder's order stays.
            var provider = _conversationThreadProviders.Find(x => x.FirstChoiceForManufacturers.Contains(manufacturer));
            if (provider != null)
            {
                _conversationThreadProviders.Remove(provider);
                _conversationThreadProviders.Insert(0, provider);
            }
        }

        private void SetSavedConversationThreadProviderFirst()
        {
            var preferedProviderId = _settings.PreferredConversationThreadProvider;
            // Matches on the full type name from GetType().ToString(), the same form that
            // SetPreferredConversationThreadProvider stores. An empty or unknown setting leaves
            // the order unchanged.
            var provider = _conversationThreadProviders.Find(x => x.GetType().ToString() == preferedProviderId);

            if (provider != null)
            {
                _conversationThreadProviders.Remove(provider);
                _conversationThreadProviders.Insert(0, provider);
            }
        }

        private void SetPreferredConversationThreadProvider(IConversationThreadProvider provider)
        {
            // Skips both the settings write and the reorder when this provider is already the
            // saved one, so repeated successes with the same provider cost nothing extra.
            if (_settings.PreferredConversationThreadProvider != provider.GetType().ToString())
            {
                _logger.Debug($"Setting {provider.GetType()} as preferred provider");
                _settings.PreferredConversationThreadProvider = provider.GetType().ToString();

                _conversationThreadProviders.Remove(provider);
                _conversationThreadProviders.Insert(0, provider);
            }
        }
    }
}
