// Stand-in for MvvmCross 3.5 (Cirrious.MvvmCross.Binding.Droid): applying a layout's local:MvxBind bindings, value converters by name. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Views;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Bindings.Source;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Cirrious.MvvmCross.Binding.Parse;

namespace Cirrious.MvvmCross.Binding.Droid.Views
{
    /// <summary>
    /// Binds every view of an inflated layout that has an MvxBind attribute to the data context.
    /// </summary>
    internal static class MvxLayoutBinder
    {
        /// <summary>
        /// The converters of the setup's ValueConverterAssemblies, by binding name.
        /// </summary>
        internal static MvxValueConverterRegistry Converters { get; set; } = new MvxValueConverterRegistry();

        /// <summary>
        /// Applies the bindings in their written order; disposing the result unhooks them all.
        /// </summary>
        internal static IDisposable Bind(View root, object dataContext)
        {
            var bindings = new List<IDisposable>();
            if (dataContext != null)
            {
                BindTree(root, dataContext, bindings);
            }

            return new CompositeDisposable(bindings);
        }

        /// <summary>
        /// Runs the action now when on the main thread, otherwise posts it to the main looper.
        /// </summary>
        internal static void RunOnMain(Action action)
        {
            if (SynchronizationContext.Current == Application.SynchronizationContext)
            {
                action();
            }
            else
            {
                PhoneStandIn.Device.RunOnMain(action);
            }
        }

        private static void BindTree(View view, object dataContext, List<IDisposable> bindings)
        {
            if (view.LayoutAttributes != null && view.LayoutAttributes.TryGetValue("MvxBind", out var text))
            {
                foreach (var description in MvxBindingParser.Parse(text))
                {
                    var binding = MvxBinding.Create(view, dataContext, description);
                    if (binding != null)
                    {
                        bindings.Add(binding);
                    }
                }
            }

            if (view is ViewGroup group)
            {
                foreach (var child in group.Children.ToList())
                {
                    BindTree(child, dataContext, bindings);
                }
            }
        }

        private sealed class CompositeDisposable : IDisposable
        {
            private readonly List<IDisposable> _items;

            public CompositeDisposable(List<IDisposable> items)
            {
                _items = items;
            }

            public void Dispose()
            {
                foreach (var item in _items)
                {
                    item.Dispose();
                }

                _items.Clear();
            }
        }
    }

    /// <summary>
    /// One source-to-target binding: source changes (from any thread) are read, converted and applied
    /// on the main thread; a two-way target's changes are written back to the source.
    /// </summary>
    internal sealed class MvxBinding : IDisposable
    {
        private readonly MvxTargetBinding _target;
        private readonly MvxBindingDescription _description;
        private readonly IMvxValueConverter _converter;
        private readonly MvxSourcePathObserver _source;
        private readonly MvxSourcePathObserver _parameterSource;
        private volatile bool _disposed;

        private MvxBinding(MvxTargetBinding target, object dataContext, MvxBindingDescription description, IMvxValueConverter converter)
        {
            _target = target;
            _description = description;
            _converter = converter;
            _source = new MvxSourcePathObserver(dataContext, description.SourcePath, OnSourceChanged);
            if (description.ConverterParameterPath != null)
            {
                _parameterSource = new MvxSourcePathObserver(dataContext, description.ConverterParameterPath, OnSourceChanged);
            }

            if (_target.DefaultMode == MvxBindingMode.TwoWay)
            {
                _target.ValueChanged += OnTargetValueChanged;
            }

            RunSafely(UpdateTarget);
        }

        internal static MvxBinding Create(View view, object dataContext, MvxBindingDescription description)
        {
            var target = MvxAndroidTargetFactory.Create(view, description.TargetName);
            if (target == null)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "No target {0} on {1}", description.TargetName, view.GetType().Name);
                return null;
            }

            IMvxValueConverter converter = null;
            if (description.ConverterName != null && !MvxLayoutBinder.Converters.TryGet(description.ConverterName, out converter))
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Converter {0} not found", description.ConverterName);
                target.Dispose();
                return null;
            }

            return new MvxBinding(target, dataContext, description, converter);
        }

        public void Dispose()
        {
            _disposed = true;
            _target.ValueChanged -= OnTargetValueChanged;
            _source.Dispose();
            _parameterSource?.Dispose();
            _target.Dispose();
        }

        private void OnSourceChanged()
        {
            MvxLayoutBinder.RunOnMain(() => RunSafely(UpdateTarget));
        }

        private void UpdateTarget()
        {
            if (_disposed || !_source.TryGetValue(out var value))
            {
                return;
            }

            if (_converter != null)
            {
                var parameter = _description.ConverterParameter;
                if (_parameterSource != null)
                {
                    _parameterSource.TryGetValue(out parameter);
                }

                value = _converter.Convert(value, _target.TargetType, parameter, CultureInfo.CurrentUICulture);
            }

            _target.SetValue(value);
        }

        private void OnTargetValueChanged(object value)
        {
            if (_converter != null)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Warning, "No way back through converter {0}", _description.ConverterName);
                return;
            }

            RunSafely(() => _source.SetValue(value));
        }

        private void RunSafely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Binding {0} {1} failed: {2}", _description.TargetName, _description.SourcePath, exception);
            }
        }
    }

    /// <summary>
    /// Value converters found by class name less "ValueConverter" or "Converter".
    /// </summary>
    internal sealed class MvxValueConverterRegistry
    {
        private readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>();

        internal static MvxValueConverterRegistry FromAssemblies(IEnumerable<Assembly> assemblies)
        {
            var registry = new MvxValueConverterRegistry();
            foreach (var type in assemblies.Where(assembly => assembly != null).Distinct().SelectMany(assembly => assembly.GetTypes()))
            {
                if (type.IsAbstract || type.IsGenericTypeDefinition || !typeof(IMvxValueConverter).IsAssignableFrom(type)
                    || type.GetConstructor(Type.EmptyTypes) == null)
                {
                    continue;
                }

                registry._converters[BindingName(type.Name)] = (IMvxValueConverter)Activator.CreateInstance(type);
            }

            return registry;
        }

        internal bool TryGet(string name, out IMvxValueConverter converter)
        {
            return _converters.TryGetValue(name, out converter);
        }

        private static string BindingName(string typeName)
        {
            foreach (var postfix in new[] { "ValueConverter", "Converter" })
            {
                if (typeName.EndsWith(postfix, StringComparison.Ordinal))
                {
                    return typeName.Substring(0, typeName.Length - postfix.Length);
                }
            }

            return typeName;
        }
    }
}
