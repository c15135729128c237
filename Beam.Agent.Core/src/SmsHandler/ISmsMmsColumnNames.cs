namespace Beam.Agent.Core.SmsHandler
{
    /// <summary>
    /// Supplies platform column names and sort order so core code never hardcodes them.
    /// </summary>
    public interface ISmsMmsColumnNames
    {
        string DefaultSortOrder { get; }

        string BaseMmsColumnId { get; }

        string BaseMmsColumnContentType { get; }

        string MmsAddrMsgId { get; }

        string MmsAddrAddress { get; }

        string MmsPartContentType { get; }

        string MmsPartData { get; }

        string MmsPartText { get; }

        string TextBasedSmsColumnsThreadId { get; }

        string TextBasedSmsColumnsDateSent { get; }

        string TextBasedSmsColumnsRead { get; }

        string TextBasedSmsColumnsType { get; }
    }
}
