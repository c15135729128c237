using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Widget;
using AndroidX.Core.Content;
using Beam.Agent.Core;
using Beam.Common.Core.Logs;
using Beam.Common.Droid.Model;
using Uri = Android.Net.Uri;

namespace Beam.Agent.Droid.Services
{
    /// <summary>
    /// Launches an e-mail client for sending e-mail.
    /// </summary>
    public class EmailClient : IEmailClient
    {
        private readonly ILogger _logger;
        private readonly IActivityUpdater _activityUpdater;
        private readonly IMetrics _metrics;

        public EmailClient(ILogger logger, IActivityUpdater activityUpdater, IMetrics metrics)
        {
            _logger = logger;
            _activityUpdater = activityUpdater;
            _metrics = metrics;
        }

        public void RequestSendingEmail(string recipient, string subject, string body, List<string> attachments)
        {
            // The application context is used for resources, toasts and the file provider, so
            // these work even when no activity is current.
            var context = global::Android.App.Application.Context;
            var isSuccessful = false;
            var isAttachmentSent = false;

            try
            {
                Intent intent;
                // Without attachments a single-item send is enough; with attachments, the
                // multiple-send action is needed to carry the list of stream URIs.
                if (HasAttachments(attachments))
                {
                    intent = new Intent(Intent.ActionSendMultiple);
                }
                else
                {
                    intent = new Intent(Intent.ActionSend);
                }

                intent.SetFlags(ActivityFlags.NewTask);
                intent.SetType("plain/text");

                // The e-mail extra expects a string array, so the single recipient is wrapped.
                intent.PutExtra(Intent.ExtraEmail, new[] { recipient });
                intent.PutExtra(Intent.ExtraSubject, subject);
                intent.PutExtra(Intent.ExtraText, body);
                intent.PutExtra(Intent.ExtraText, body);

                if (HasAttachments(attachments))
                {
                    var files = new List<IParcelable>();

                    foreach (var attachment in attachments)
                    {
                        var file = new Java.IO.File(attachment);
                        Uri uri;

                        // Before Android M (API 23), file URIs are used. From M onward, a content
                        // URI comes from the FileProvider whose authority is the package name
                        // followed by ".fileprovider". That provider must be declared in the app
                        // manifest with a path that covers the file.
                        if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                        {
                            uri = Uri.FromFile(file);
                        }
                        else
                        {
                            uri = FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", file);
                        }

                        files.Add(uri);
                    }

                    intent.PutParcelableArrayListExtra(Intent.ExtraStream, files);
                    // Gives the chosen e-mail app read access to the content URIs it receives.
                    intent.AddFlags(ActivityFlags.GrantReadUriPermission);

                    // Set only after every attachment URI was built. If building one throws, that
                    // exception propagates after the finally block has recorded the metric.
                    isAttachmentSent = true;
                }

                // The chooser is started from the current activity; with none available, the user
                // gets a toast and nothing is sent.
                if (_activityUpdater?.CurrentActivity != null)
                {
                    _activityUpdater.CurrentActivity.StartActivity(Intent.CreateChooser(intent, context.Resources.GetString(Resource.String.send_logs_title)));
                    _logger.Info("EmailClient -> Started activity for sending email");
                    isSuccessful = true;
                }
                else
                {
                    Toast.MakeText(context, "Failed to send email...", ToastLength.Short).Show();
                    _logger.Error(new InvalidOperationException(), "EmailClient -> Not able to send logs. Activity is null");
                }
            }
            catch (ActivityNotFoundException ex)
            {
                _logger.Error(ex, "No E-mail client on the device");
                Toast.MakeText(context, Resource.String.no_email_client, ToastLength.Short).Show();
            }
            finally
            {
                // Recorded on every path, including failures. Both flags are sent as lowercase
                // "true" or "false".
                _metrics.Track("request.send.email", new Dictionary<string, string> { { "attachments", isAttachmentSent.ToString().ToLower() }, { "successful", isSuccessful.ToString().ToLower() } });
            }
        }

        private bool HasAttachments(List<string> attachments)
        {
            // Null and empty lists are treated the same, as no attachments.
            return attachments != null && attachments.Count > 0;
        }
    }
}
