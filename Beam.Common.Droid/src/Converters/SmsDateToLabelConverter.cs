/*
 * Labels a timestamp in the current culture: the short time if its local date is today, otherwise
 * the short date.
 */
using Cirrious.CrossCore.Converters;
using System;
using System.Globalization;

namespace Beam.Common.Droid.Converters
{
    public class SmsDateToLabelConverter : MvxValueConverter<DateTime, string>
    {
        protected override string Convert(DateTime value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value whose Kind is Local is left unchanged, while an Unspecified one is treated
            // as UTC and converted.
            var localDate = value.ToLocalTime();

            if (DateTime.Today == localDate.Date)
                return localDate.ToShortTimeString();

            return localDate.Date.ToShortDateString();
        }
    }
}
