/*
 * Keeps the earliest tracked MMS time for each conversation thread, so a later sync of that thread
 * can be widened to start at that time. The map is held in memory under a lock. After every change
 * it is written to settings as one string, and the constructor reads it back so corrections
 * survive a restart. GetCorrectionAndClear consumes an entry: the entry is removed and persisted
 * before the adjusted time is returned.
 */
using Beam.Common.Core.Helpers;
using Beam.Common.Core.Logs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Beam.Agent.Core.SmsHandler
{
    public class MmsDownloadedTracker : IMmsDownloadedTracker
    {
        public const string MmsCorrectionKey = "MmsCorrectionKey";

        private readonly ISettingsBase _settings;
        private readonly ILogger _logger;
        /// <summary>
        /// Maps a thread id to the earliest tracked MMS time. It is protected so subclasses can
        /// reach it, and the public methods guard it with _locker.
        /// </summary>
        protected readonly Dictionary<int, DateTime> Correction = new Dictionary<int, DateTime>();
        private readonly object _locker = new object();

        public MmsDownloadedTracker(ISettingsBase settings, ILogger logger)
        {
            _settings = settings;
            _logger = logger;

            Load();

            _logger.Debug($"MmsDownloadedTracker -> Detected '{Correction.Count}' time corrections after restart");
        }

        /// <summary>
        /// Only an earlier time replaces a stored one, and the change is persisted at once.
        /// </summary>
        public void TrackNewMms(int threadId, DateTime time)
        {
            _logger.Debug($"MmsDownloadedTracker -> Add new MMS correction time");
            lock (_locker)
            {
                if (Correction.TryGetValue(threadId, out var value))
                {
                    // Equal or earlier times are stored. A later time falls through to
                    // UpdateSettings with the stored value unchanged.
                    if (value >= time)
                    {
                        Correction[threadId] = time;
                        UpdateSettings();
                        return;
                    }
                }
                else
                {
                    Correction.Add(threadId, time);
                }
                UpdateSettings();
            }
        }

        public DateTime? GetCorrectionAndClear(int threadId, DateTime? requestedTime)
        {
            _logger.Debug($"MmsDownloadedTracker -> Check if need to correct the conversation date");
            lock (_locker)
            {
                if (!Correction.TryGetValue(threadId, out var value))
                {
                    _logger.Debug($"MmsDownloadedTracker -> No correction required");
                    return requestedTime;
                }

                // Removed before the checks below, so the entry is dropped even when no time was
                // requested or the stored time is later.
                Correction.Remove(threadId);
                UpdateSettings();

                if (!requestedTime.HasValue)
                {
                    _logger.Debug($"MmsDownloadedTracker -> Correction exist, but no view port is required, so remove no correction");
                    return null;
                }

                // Returns the earlier of the two times. Stored 10:00 with requested 12:00 gives
                // 10:00, while stored 10:00 with requested 09:00 returns 09:00.
                if (value < requestedTime.Value)
                {
                    _logger.Debug(
                        $"MmsDownloadedTracker -> Correct date and clear correction for the thread '{threadId}'");
                    return value;
                }
            }

            return requestedTime;
        }

        public long GetCorrection(int threadId, long requestedTime)
        {
            lock (_locker)
            {
                return requestedTime;
            }
        }

        private void Load()
        {
            var storedValue = _settings.GetValueOrDefault(MmsCorrectionKey, string.Empty);

            try
            {
                if (!string.IsNullOrEmpty(storedValue))
                {
                    // Reads the format written by Serialize, where entries are separated by '|'
                    // and each one is id=time. Empty segments are skipped.
                    var parsedPairs = storedValue.Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries)
                        .Select(part => part.Split('='));

                    foreach (var parsedPair in parsedPairs)
                    {
                        var threadId = int.Parse(parsedPair[0]);
                        var time = DateTime.Parse(parsedPair[1], CultureInfo.InvariantCulture);
                        // A duplicate id, a malformed entry or a missing '=' throws. The catch
                        // below keeps the entries added before the bad one and drops the rest.
                        Correction.Add(threadId, time);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Exception when loading MMS time correction");
            }
        }

        private void UpdateSettings()
        {
            _settings.AddOrUpdateValue(MmsCorrectionKey, Serialize());
        }

        private string Serialize()
        {
            // Uses seven fraction digits and the invariant culture, so DateTime.Parse in Load
            // reads back the full sub-second value.
            var pairs = Correction.Select(x => $"{x.Key}={x.Value.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture)}");


            return string.Join(@"|", pairs);
        }
    }
}
