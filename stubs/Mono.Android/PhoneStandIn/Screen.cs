// Part of the Mono.Android stand-in: what the phone shows and the user's touches (not an Android API).
// Runs on the main looper.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text.Method;
using Android.Views;
using Android.Widget;

namespace PhoneStandIn
{
    internal static class Screen
    {
        public static string Describe()
        {
            var text = new StringBuilder();
            var top = Tasks.Top;
            if (top == null)
            {
                text.AppendLine("Screen: home (no app activity)");
            }
            else
            {
                text.AppendLine("Screen: " + top.GetType().Name + (string.IsNullOrEmpty(top.Title) ? string.Empty : " \"" + top.Title + "\""));
                if (top.Window.TitleView != null)
                {
                    text.AppendLine("  title bar:");
                    DescribeView(text, top.Window.TitleView, "    ");
                }

                if (top.ContentView != null)
                {
                    text.AppendLine("  content:");
                    DescribeView(text, top.ContentView, "    ");
                }
            }

            var dialog = Tasks.TopDialog;
            if (dialog != null)
            {
                text.AppendLine("Dialog (" + dialog.Kind + "): " + dialog.Title);
                foreach (var line in (dialog.Message ?? string.Empty).Split('\n').Where(l => l.Length > 0))
                {
                    text.AppendLine("  " + line.TrimEnd('\r'));
                }

                text.AppendLine("  buttons: " + string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]")));
            }

            foreach (var posted in NotificationManager.Instance.Posted)
            {
                var notification = posted.Value;
                text.AppendLine("Notification #" + posted.Key + " " + notification.Title + ": " + notification.Text
                    + (notification.Ongoing ? " (ongoing)" : string.Empty));
            }

            foreach (var toast in Device.Toasts.Where(t => t.IsVisible))
            {
                text.AppendLine("Toast: " + toast.Text);
            }

            return text.ToString();
        }

        public static bool Tap(string idOrText)
        {
            var dialog = Tasks.TopDialog;
            if (dialog != null)
            {
                var index = dialog.Buttons.ToList().FindIndex(b => string.Equals(b, idOrText, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                {
                    Tasks.Dismiss(dialog, index);
                    return true;
                }
            }
            else
            {
                var view = Find(idOrText, false);
                if (view != null)
                {
                    return view.Enabled && (FollowLink(view, idOrText) || view.PerformClick() || true);
                }
            }

            // A notification is tapped by its title or text: that sends its content intent.
            var tapped = NotificationManager.Instance.Posted.Select(p => p.Value).FirstOrDefault(n => n.ContentIntent != null
                && (string.Equals(n.Title, idOrText, StringComparison.OrdinalIgnoreCase) || string.Equals(n.Text, idOrText, StringComparison.OrdinalIgnoreCase)));
            tapped?.ContentIntent.Send(0);
            return tapped != null;
        }

        /// <summary>A tap on a text view with LinkMovementMethod starts ACTION_VIEW for the tapped link's URL (else its first).</summary>
        private static bool FollowLink(View view, string idOrText)
        {
            if (!(view is TextView textView) || !(textView.MovementMethod is LinkMovementMethod) || textView.Links.Length == 0)
            {
                return false;
            }

            var url = textView.Links.FirstOrDefault(l => string.Equals(l.Key, idOrText, StringComparison.OrdinalIgnoreCase)).Value ?? textView.Links[0].Value;
            Tasks.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
            return true;
        }

        public static bool Type(string idOrText, string text)
        {
            if (Tasks.TopDialog != null || !(Find(idOrText, true) is TextView view) || !view.Enabled)
            {
                return false;
            }

            view.Text = text;
            return true;
        }

        /// <summary>A shown view of the top activity by id name, then by text, hint or content description.</summary>
        private static View Find(string idOrText, bool editTextFirst)
        {
            var top = Tasks.Top;
            if (top == null)
            {
                return null;
            }

            var views = new[] { top.Window.TitleView, top.ContentView }.Where(v => v != null)
                .SelectMany(v => v.Descendants()).Where(IsShown).ToList();
            bool Is(string value) => string.Equals(value, idOrText, StringComparison.OrdinalIgnoreCase);
            var matches = views.Where(v => Is(IdName(v))).Concat(views.Where(v => v is TextView t && (Is(t.Text) || Is(t.Hint))))
                .Concat(views.Where(v => Is(v.ContentDescription))).Concat(views.Where(v => v is TextView t && t.Links.Any(l => Is(l.Key)))).ToList();
            return (editTextFirst ? matches.FirstOrDefault(v => v is EditText) : null) ?? matches.FirstOrDefault();
        }

        private static bool IsShown(View view)
        {
            for (var v = view; v != null; v = v.Parent)
            {
                if (v.Visibility != ViewStates.Visible)
                {
                    return false;
                }
            }

            return true;
        }

        private static string IdName(View view)
        {
            return ResourceTable.NameOf(view.Id) ?? (view.LayoutAttributes.TryGetValue("id", out var id) ? id.Split('/').Last() : null);
        }

        private static void DescribeView(StringBuilder text, View view, string indent)
        {
            var id = IdName(view);
            var details = new List<string>();
            switch (view)
            {
                case CompoundButton button:
                    details.Add(button.Checked ? "[on]" : "[off]");
                    details.Add(Quote(button.Text));
                    break;
                case TextView textView:
                    details.Add(textView.Text.Length > 0 || string.IsNullOrEmpty(textView.Hint) ? Quote(textView.Text) : "hint " + Quote(textView.Hint));
                    if (textView.Style == TypefaceStyle.Bold)
                    {
                        details.Add("bold");
                    }

                    if (textView.TextColor != null)
                    {
                        details.Add("color " + textView.TextColor);
                    }

                    break;
                case ImageView image when image.ImageName != null:
                    details.Add("image " + image.ImageName);
                    break;
                case ProgressBar bar:
                    details.Add("progress " + bar.Progress);
                    break;
            }

            if (!view.Enabled)
            {
                details.Add("(disabled)");
            }

            if (view.Visibility != ViewStates.Visible)
            {
                details.Add("(" + view.Visibility.ToString().ToLowerInvariant() + ")");
            }

            if (view.RunningAnimator != null)
            {
                details.Add("animating " + view.RunningAnimator);
            }

            var worthALine = id != null || view is TextView || view is ImageView || view is ProgressBar;
            var childIndent = indent;
            if (worthALine)
            {
                text.AppendLine(indent + view.GetType().Name + (id == null ? string.Empty : " #" + id) + " " + string.Join(" ", details.Where(d => d.Length > 0)));
                childIndent = indent + "  ";
            }

            if (view is ViewGroup group && view.Visibility == ViewStates.Visible)
            {
                foreach (var child in group.Children)
                {
                    DescribeView(text, child, childIndent);
                }
            }
        }

        private static string Quote(string value) => string.IsNullOrEmpty(value) ? string.Empty : "\"" + value.Replace("\n", "\\n") + "\"";
    }
}
