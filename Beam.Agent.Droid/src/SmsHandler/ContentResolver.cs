/*
 * Adapts Android's application ContentResolver to the string-URI IContentResolver interface. Each
 * call parses the string into an Android Uri and forwards it to the application context's
 * resolver. Query wraps the returned Android cursor in ContentResolverCursor. Query and
 * OpenInputStream turn a Java SecurityException into LackPermissionsException.
 */
using Android.Content;
using Android.Database;
using Beam.Agent.Core.SmsHandler;
using Beam.Common.Core.Connection.Handshake;
using System.IO;

namespace Beam.Agent.Droid.SmsHandler
{
    public class ContentResolver : IContentResolver
    {
        public IContentResolverCursor Query(string uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            try
            {
                var contentResolver = Android.App.Application.Context.ApplicationContext.ContentResolver;
                var receivedUri = Android.Net.Uri.Parse(uri);

                // A null cursor from the provider is still wrapped. Callers get a non-null wrapper
                // whose Close and Dispose accept null, while its other members throw on use.
                return new ContentResolverCursor(contentResolver.Query(receivedUri, projection, selection, selectionArgs, sortOrder));
            }
            catch (Java.Lang.SecurityException)
            {
                throw new LackPermissionsException("Error while quiring for results");
            }
        }

        public Stream OpenInputStream(string uri)
        {
            try
            {
                var contentUri = Android.Net.Uri.Parse(uri);
                return Android.App.Application.Context.ApplicationContext.ContentResolver.OpenInputStream(contentUri);
            }
            catch (Java.Lang.SecurityException ex)
            {
                // Unlike Query, this keeps the Java exception's message in the new exception's
                // text.
                throw new LackPermissionsException("Error while quiring for results: " + ex.Message);
            }
        }

        public void RegisterContentObserver(string uri, object observer, bool notifyForDescendants)
        {
            Android.Net.Uri contentUri = Android.Net.Uri.Parse(uri);
            // The observer is cast to ContentObserver, so passing any other type throws
            // InvalidCastException.
            Android.App.Application.Context.ApplicationContext.ContentResolver.RegisterContentObserver(contentUri, notifyForDescendants, (ContentObserver)observer);
        }

        public void UnregisterContentObserver(object observer)
        {
            Android.App.Application.Context.ApplicationContext.ContentResolver.UnregisterContentObserver((ContentObserver)observer);
        }
    }
}
