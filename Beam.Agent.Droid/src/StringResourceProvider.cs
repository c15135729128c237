/*
 * Reads localized strings from the resources of the application context that Setup passes in.
 */
using Android.Content;
using Beam.Agent.Core;

namespace Beam.Agent.Droid
{
    public class StringResourceProvider : IStringResourceProvider
    {
        private readonly Context _applicationContext;

        public StringResourceProvider(Context applicationContext)
        {
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// Each property returns null instead of throwing when the context has no Resources object.
        /// </summary>
        public string Unknown => _applicationContext.Resources?.GetString(Resource.String.Unknown);
        public string SupportEmailAddress => _applicationContext.Resources?.GetString(Resource.String.SupportEmailAddress);
        public string SendLogsEmailBody => _applicationContext.Resources?.GetString(Resource.String.SendLogsEmailBody);
        public string SendLogsEmailSubject => _applicationContext.Resources?.GetString(Resource.String.SendLogsEmailSubject);

        /// <summary>
        /// Looks up any string resource by its generated id, and returns null in the same way when
        /// Resources is missing.
        /// </summary>
        public string GetStringResource(int resourceId)
        {
            return _applicationContext.Resources?.GetString(resourceId);
        }
    }
}
