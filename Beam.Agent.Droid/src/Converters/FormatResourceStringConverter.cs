/*
 * Formats a string resource, looked up by the name given as the converter parameter, with the
 * bound value as its first argument.
 */
using System;
using System.Globalization;
using Cirrious.CrossCore.Converters;
using Context = Android.App.Application;

namespace Beam.Agent.Droid.Converters
{
    public class FormatResourceStringConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            var resources = Context.Context.Resources;
            // A missing or non-string parameter yields an empty string. Example: a resource whose
            // text is "Hi {0}" and the value "x" give "Hi x".
            var resourceName = parameter as string;
            if (resourceName == null)
            {
                return string.Empty;
            }

            var resourceId = resources.GetIdentifier(resourceName, "string", Context.Context.PackageName);

            var resourceText = resources.GetText(resourceId);
            return string.Format(resourceText, value);
        }
    }
}
