/*
 * Binding converter that returns false only when the value equals the enum member named by the
 * string parameter. For example, Connected with parameter "Connected" gives false. A non-string
 * parameter, a null or undefined value, or a name that does not parse all give true.
 */
using Cirrious.CrossCore.Converters;
using System;
using System.Globalization;

namespace Beam.Common.Droid.Converters
{
    public class EnumHideIfEqualConverter : MvxValueConverter<Enum, bool>
    {
        protected override bool Convert(Enum value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(parameter is string param)) return true;

            if (value == null || !Enum.IsDefined(value.GetType(), value))
                return true;

            try
            {
                var paramValue = Enum.Parse(value.GetType(), param);
                return !value.Equals(paramValue);
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}
