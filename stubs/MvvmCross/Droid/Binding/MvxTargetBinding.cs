// Stand-in for MvvmCross 3.5 (Cirrious.MvvmCross.Binding(.Droid)): MvxTargetBinding, MvxConvertingTargetBinding, MvxAndroidTargetBinding. Written from this project's callers.
using System;

namespace Cirrious.MvvmCross.Binding.Bindings.Target
{
    /// <summary>
    /// The view end of one binding: receives values and, for two-way targets, reports the user's changes.
    /// </summary>
    public abstract class MvxTargetBinding : IDisposable
    {
        private bool _settingValue;

        protected MvxTargetBinding(object target)
        {
            Target = target;
        }

        public abstract Type TargetType { get; }

        public virtual MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.OneWay; }
        }

        protected object Target { get; }

        /// <summary>
        /// Raised with the new value when the user changes a two-way target.
        /// </summary>
        internal event Action<object> ValueChanged;

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Sets the target's value; the change events this raises on the target are not reported back as the user's.
        /// </summary>
        internal void SetValue(object value)
        {
            _settingValue = true;
            try
            {
                SetValueCore(value);
            }
            finally
            {
                _settingValue = false;
            }
        }

        internal abstract void SetValueCore(object value);

        protected void FireValueChanged(object newValue)
        {
            if (!_settingValue)
            {
                ValueChanged?.Invoke(newValue);
            }
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }

    public abstract class MvxConvertingTargetBinding : MvxTargetBinding
    {
        protected MvxConvertingTargetBinding(object target)
            : base(target)
        {
        }

        internal override void SetValueCore(object value)
        {
            if (Target != null)
            {
                SetValueImpl(Target, value);
            }
        }

        protected abstract void SetValueImpl(object target, object value);
    }
}

namespace Cirrious.MvvmCross.Binding.Droid.Target
{
    using Cirrious.MvvmCross.Binding.Bindings.Target;

    public abstract class MvxAndroidTargetBinding : MvxConvertingTargetBinding
    {
        protected MvxAndroidTargetBinding(object target)
            : base(target)
        {
        }
    }
}
