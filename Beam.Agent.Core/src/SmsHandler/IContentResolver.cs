using System.IO;

namespace Beam.Agent.Core.SmsHandler
{
    /// <summary>
    /// Wraps the platform content resolver so core code can query message stores by URI string.
    /// </summary>
    public interface IContentResolver
    {
        IContentResolverCursor Query(string uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);

        Stream OpenInputStream(string uri);

        /// <summary>
        /// Register a ContentObserver
        /// </summary>
        void RegisterContentObserver(string uri, object observer, bool notifyForDescendants);

        void UnregisterContentObserver(object observer);
    }
}
