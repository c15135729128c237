/*
 * One-way MvvmCross target binding that sets a TextView's text colour from a bound boolean value.
 */
using System;
using Android.Graphics;
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;

namespace Beam.Common.Droid.Binding
{
    public class FontColorStyleTextViewBinding : MvxAndroidTargetBinding
    {
        public FontColorStyleTextViewBinding(TextView textView)
            : base(textView)
        {
            _textView = textView;
        }

        public override Type TargetType
        {
            get { return typeof(bool); }
        }

        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.OneWay; }
        }

        protected override void SetValueImpl(object target, object value)
        {
            // True gives dark grey; null or false gives black. Convert.ToBoolean throws on values
            // it cannot convert, so the bound source should be a bool.
            if (value != null && Convert.ToBoolean(value))
            {
                _textView.SetTextColor(Color.DarkGray);
            }
            else
            {
                _textView.SetTextColor(Color.Black);
            }
        }

        /// <summary>
        /// Typed copy of the target, so the setter needs no cast.
        /// </summary>
        private readonly TextView _textView;
    }
}
