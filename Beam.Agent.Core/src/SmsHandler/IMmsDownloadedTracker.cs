using System;

namespace Beam.Agent.Core.SmsHandler
{
    /// <summary>
    /// Remembers when a picture message arrived in a thread so its later stored time can be
    /// corrected.
    /// </summary>
    public interface IMmsDownloadedTracker
    {
        /// <summary>
        /// Register a new mms that might be downloaded, setting down the time it was received
        /// </summary>
        /// <param name="threadId">threadId of the sms the received mms is associated with</param>
        /// <param name="time">The time in milliseconds since January 1, 1970, 00:00:00 GMT when the mms was received.</param>
        void TrackNewMms(int threadId, DateTime time);

        /// <summary>
        /// Returns the correction for normalized(in most cases) time and clears the memory for this thread
        /// </summary>
        /// <param name="threadId">Sms thread id</param>
        /// <param name="requestedTime">The time in milliseconds since January 1, 1970, 00:00:00 GMT when the mms was received and normalized</param>
        /// <returns>Time that should be used instead of requestedTime or null if requestedTime couldn't be fixed</returns>
        DateTime? GetCorrectionAndClear(int threadId, DateTime? requestedTime);

        /// <summary>
        /// Same correction on millisecond values.
        /// </summary>
        long GetCorrection(int threadId, long requestedTime);
    }
}
