using Android.Net;
using Beam.Agent.Core.SmsHandler;

namespace Beam.Agent.Droid.SmsHandler
{
    class ContentUris : IContentUris
    {
        public string WithAppendedId(string contentUri, long id)
        {
            return Android.Content.ContentUris.WithAppendedId(Uri.Parse(contentUri), id).ToString();
        }
    }
}
