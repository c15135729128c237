// Stand-in for Mono.Android (Xamarin.Android): Android.Widget (text, buttons, images, progress, layouts, Toast).
// Written from this project's callers.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using PhoneStandIn;

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = string.Empty;
        private string _hint;

        public TextView(Context context) : base(context)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>The text; a change raises TextChanged.</summary>
        public string Text
        {
            get => _text;
            set
            {
                var old = _text;
                _text = value ?? string.Empty;
                if (old != _text)
                {
                    TextChanged?.Invoke(this, new TextChangedEventArgs());
                    Device.RaiseChanged();
                }
            }
        }

        public string Hint
        {
            get => _hint;
            set => Change(ref _hint, value);
        }

        public IMovementMethod MovementMethod { get; set; }

        /// <summary>The links (text, URL) of the string resource the layout gave as text.</summary>
        internal KeyValuePair<string, string>[] Links { get; set; } = new KeyValuePair<string, string>[0];

        internal Color? TextColor { get; private set; }

        internal TypefaceStyle Style { get; private set; }

        public void SetTextColor(Color color)
        {
            TextColor = color;
            Device.RaiseChanged();
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Style = style;
            Device.RaiseChanged();
        }

        internal void InitText(string text)
        {
            _text = text ?? string.Empty;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context) : base(context)
        {
        }
    }

    /// <summary>A two-state button; a click toggles it.</summary>
    public abstract class CompoundButton : Button
    {
        private bool _checked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>The state; a change raises CheckedChange.</summary>
        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs());
                    Device.RaiseChanged();
                }
            }
        }

        public override bool PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
            return true;
        }

        internal void InitChecked(bool isChecked)
        {
            _checked = isChecked;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            internal CheckedChangeEventArgs()
            {
            }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        private string _imageName;

        public ImageView(Context context) : base(context)
        {
        }

        /// <summary>The name of the drawable or bitmap shown.</summary>
        internal string ImageName
        {
            get => _imageName;
            set => Change(ref _imageName, value);
        }

        public void SetImageBitmap(Bitmap bm)
        {
            ImageName = bm?.Name;
        }

        /// <summary>Scaling is not shown by the phone's text screen.</summary>
        public void SetScaleType(ScaleType scaleType)
        {
        }

        public sealed class ScaleType : Java.Lang.Object
        {
            private ScaleType()
            {
            }

            public static ScaleType FitCenter { get; } = new ScaleType();

            public static ScaleType FitStart { get; } = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        private int _progress;

        public ProgressBar(Context context) : base(context)
        {
        }

        public int Progress
        {
            get => _progress;
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnProgressSet();
                    Device.RaiseChanged();
                }
            }
        }

        internal virtual void OnProgressSet()
        {
        }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context)
        {
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        internal override void OnProgressSet()
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs());
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            internal ProgressChangedEventArgs()
            {
            }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    /// <summary>A short message; the phone records every toast shown.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string _text;
        private readonly ToastLength _duration;

        private Toast(string text, ToastLength duration)
        {
            _text = text;
            _duration = duration;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            if (!Device.IsMainThread)
            {
                throw new Java.Lang.RuntimeException("Can't toast on a thread that has not called Looper.prepare()");
            }

            return new Toast(text, duration);
        }

        public static Toast MakeText(Context context, int resId, ToastLength duration)
        {
            return MakeText(context, context.Resources.GetString(resId), duration);
        }

        public void Show()
        {
            Device.ShowToast(_text, _duration == ToastLength.Long);
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        internal TextChangedEventArgs()
        {
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    /// <summary>Makes links in a text view followable: a tap on the view (by id or link text) opens the link's URL.</summary>
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        private LinkMovementMethod()
        {
        }

        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}
