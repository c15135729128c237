namespace Beam.Agent.Droid
{
    /// <summary>
    /// Tags for the Android system log.
    /// </summary>
    public static class LogTags
    {
        /// <summary>
        /// The tag BeamService and the Android log appender write under.
        /// </summary>
        public const string Tag = "[BEAM]";
    }
}
