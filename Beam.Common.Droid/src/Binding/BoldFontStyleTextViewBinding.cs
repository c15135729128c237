/*
 * One-way MvvmCross target binding that switches a TextView's typeface style from a bound boolean
 * value.
 */
using System;
using Android.Graphics;
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;

namespace Beam.Common.Droid.Binding
{
    public class BoldFontStyleTextViewBinding : MvxAndroidTargetBinding
    {
        public BoldFontStyleTextViewBinding(TextView textView) : base(textView)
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
            // True gives the normal style, while null or false gives bold. Convert.ToBoolean
            // throws on values it cannot convert, such as the string "yes", so the bound source
            // should supply a bool.
            if (value != null && Convert.ToBoolean(value))
            {
                _textView.SetTypeface(null, TypefaceStyle.Normal);
            }
            else
            {
                _textView.SetTypeface(null, TypefaceStyle.Bold);
            }
        }

        /// <summary>
        /// Typed copy of the target, so the setter needs no cast.
        /// </summary>
        private readonly TextView _textView;
    }
}
