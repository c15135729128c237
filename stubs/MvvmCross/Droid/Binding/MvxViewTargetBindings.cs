// Stand-in for MvvmCross 3.5 (Cirrious.MvvmCross.Binding.Droid): the Android targets the layouts use (Text, Click, Checked, Enabled, Visibility, Visible, Bitmap). Written from this project's callers.
using System;
using System.Globalization;
using System.Windows.Input;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Cirrious.MvvmCross.Binding.Droid.Target
{
    /// <summary>
    /// Creates the target binding for a target name on a view; null when the view has no such target.
    /// </summary>
    internal static class MvxAndroidTargetFactory
    {
        internal static MvxAndroidTargetBinding Create(View view, string targetName)
        {
            switch (targetName)
            {
                case "Text":
                    return view is TextView textView ? new MvxTextViewTextTargetBinding(textView) : null;
                case "Click":
                    return new MvxViewClickTargetBinding(view);
                case "Checked":
                    return view is CompoundButton button ? new MvxCompoundButtonCheckedTargetBinding(button) : null;
                case "Enabled":
                    return new MvxViewEnabledTargetBinding(view);
                case "Visibility":
                    return new MvxViewVisibilityTargetBinding(view);
                case "Visible":
                    return new MvxViewVisibleTargetBinding(view);
                case "Bitmap":
                    return view is ImageView imageView ? new MvxImageViewBitmapTargetBinding(imageView) : null;
                default:
                    return null;
            }
        }

        internal static bool ToBool(object value)
        {
            if (value == null)
            {
                return false;
            }

            if (value is bool boolean)
            {
                return boolean;
            }

            try
            {
                return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return true;
            }
        }
    }

    /// <summary>
    /// TextView.Text; two-way on an EditText (TextChanged).
    /// </summary>
    internal sealed class MvxTextViewTextTargetBinding : MvxAndroidTargetBinding
    {
        private readonly TextView _textView;

        public MvxTextViewTextTargetBinding(TextView textView)
            : base(textView)
        {
            _textView = textView;
            if (DefaultMode == MvxBindingMode.TwoWay)
            {
                _textView.TextChanged += OnTextChanged;
            }
        }

        public override Type TargetType
        {
            get { return typeof(string); }
        }

        public override MvxBindingMode DefaultMode
        {
            get { return _textView is EditText ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay; }
        }

        protected override void SetValueImpl(object target, object value)
        {
            var text = Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
            if (_textView.Text == text)
            {
                return;
            }

            _textView.Text = text;
        }

        protected override void Dispose(bool isDisposing)
        {
            _textView.TextChanged -= OnTextChanged;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            FireValueChanged(_textView.Text);
        }
    }

    /// <summary>
    /// CompoundButton.Checked, two-way (CheckedChange).
    /// </summary>
    internal sealed class MvxCompoundButtonCheckedTargetBinding : MvxAndroidTargetBinding
    {
        private readonly CompoundButton _button;

        public MvxCompoundButtonCheckedTargetBinding(CompoundButton button)
            : base(button)
        {
            _button = button;
            _button.CheckedChange += OnCheckedChange;
        }

        public override Type TargetType
        {
            get { return typeof(bool); }
        }

        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.TwoWay; }
        }

        protected override void SetValueImpl(object target, object value)
        {
            var isChecked = MvxAndroidTargetFactory.ToBool(value);
            if (_button.Checked == isChecked)
            {
                return;
            }

            _button.Checked = isChecked;
        }

        protected override void Dispose(bool isDisposing)
        {
            _button.CheckedChange -= OnCheckedChange;
        }

        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            FireValueChanged(_button.Checked);
        }
    }

    /// <summary>
    /// View.Click runs the bound command when it can execute; Enabled follows CanExecute.
    /// </summary>
    internal sealed class MvxViewClickTargetBinding : MvxAndroidTargetBinding
    {
        private readonly View _view;
        private ICommand _command;

        public MvxViewClickTargetBinding(View view)
            : base(view)
        {
            _view = view;
            _view.Click += OnClick;
        }

        public override Type TargetType
        {
            get { return typeof(ICommand); }
        }

        protected override void SetValueImpl(object target, object value)
        {
            if (_command != null)
            {
                _command.CanExecuteChanged -= OnCanExecuteChanged;
            }

            _command = value as ICommand;
            if (_command != null)
            {
                _command.CanExecuteChanged += OnCanExecuteChanged;
            }

            RefreshEnabled();
        }

        protected override void Dispose(bool isDisposing)
        {
            _view.Click -= OnClick;
            if (_command != null)
            {
                _command.CanExecuteChanged -= OnCanExecuteChanged;
            }
        }

        private void OnClick(object sender, EventArgs e)
        {
            var command = _command;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            MvxLayoutBinder.RunOnMain(RefreshEnabled);
        }

        private void RefreshEnabled()
        {
            _view.Enabled = _command != null && _command.CanExecute(null);
        }
    }

    internal sealed class MvxViewEnabledTargetBinding : MvxAndroidTargetBinding
    {
        public MvxViewEnabledTargetBinding(View view)
            : base(view)
        {
        }

        public override Type TargetType
        {
            get { return typeof(bool); }
        }

        protected override void SetValueImpl(object target, object value)
        {
            ((View)target).Enabled = MvxAndroidTargetFactory.ToBool(value);
        }
    }

    internal sealed class MvxViewVisibilityTargetBinding : MvxAndroidTargetBinding
    {
        public MvxViewVisibilityTargetBinding(View view)
            : base(view)
        {
        }

        public override Type TargetType
        {
            get { return typeof(ViewStates); }
        }

        protected override void SetValueImpl(object target, object value)
        {
            ((View)target).Visibility = value is ViewStates state ? state : (ViewStates)Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Visible: true shows the view, false makes it Gone.
    /// </summary>
    internal sealed class MvxViewVisibleTargetBinding : MvxAndroidTargetBinding
    {
        public MvxViewVisibleTargetBinding(View view)
            : base(view)
        {
        }

        public override Type TargetType
        {
            get { return typeof(bool); }
        }

        protected override void SetValueImpl(object target, object value)
        {
            ((View)target).Visibility = MvxAndroidTargetFactory.ToBool(value) ? ViewStates.Visible : ViewStates.Gone;
        }
    }

    internal sealed class MvxImageViewBitmapTargetBinding : MvxAndroidTargetBinding
    {
        public MvxImageViewBitmapTargetBinding(ImageView imageView)
            : base(imageView)
        {
        }

        public override Type TargetType
        {
            get { return typeof(Bitmap); }
        }

        protected override void SetValueImpl(object target, object value)
        {
            ((ImageView)target).SetImageBitmap(value as Bitmap);
        }
    }
}
