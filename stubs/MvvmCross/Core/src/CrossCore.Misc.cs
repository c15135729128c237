// Stand-in for MvvmCross 3.5 (Cirrious.CrossCore): Cirrious.CrossCore.Exceptions, .IoC, .Platform and .Converters. Written from this project's callers.
using System;
using System.Globalization;

namespace Cirrious.CrossCore.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string message)
            : base(message)
        {
        }
    }
}

namespace Cirrious.CrossCore.IoC
{
    /// <summary>
    /// Only constructed (linker hint); the container here does no property injection.
    /// </summary>
    public class MvxPropertyInjector
    {
    }
}

namespace Cirrious.CrossCore.Platform
{
    public enum MvxTraceLevel
    {
        Diagnostic = 0,
        Warning = 1,
        Error = 2
    }

    public interface IMvxTrace
    {
        void Trace(MvxTraceLevel level, string tag, Func<string> message);

        void Trace(MvxTraceLevel level, string tag, string message);

        void Trace(MvxTraceLevel level, string tag, string message, params object[] args);
    }

    public interface IMvxTextSerializer
    {
        string SerializeObject(object toSerialise);

        T DeserializeObject<T>(string inputText);
    }
}

namespace Cirrious.CrossCore.Converters
{
    /// <summary>
    /// Untyped entry point the binding layer calls.
    /// </summary>
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        object IMvxValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value == null ? default(TFrom) : (TFrom)value, targetType, parameter, culture);
        }

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("MvxValueConverter.Convert");
        }
    }
}
