/*
 * Binding converter that returns true only when the value equals the enum member named by the
 * string parameter. For example, Connected with parameter "Connected" gives true. A non-string
 * parameter, a null or undefined value, or a name that does not parse all give false.
 */
using Cirrious.CrossCore.Converters;
using System;
using System.Globalization;

namespace Beam.Common.Droid.Converters
{
    public class EnumVisibleIfEqualConverter : MvxValueConverter<Enum, bool>
    {
        protected override bool Convert(Enum value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(parameter is string param)) return false;

            if (value == null || !Enum.IsDefined(value.GetType(), value))
                return false;

            try
            {
                var paramValue = Enum.Parse(value.GetType(), param);
                return value.Equals(paramValue);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
