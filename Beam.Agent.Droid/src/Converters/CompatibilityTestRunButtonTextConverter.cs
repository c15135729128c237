/*
 * Picks the test button's caption from a bool: true gives the rerun string and false the run
 * string. Both are read from the application context's resources through the Context alias.
 */
using System;
using System.Globalization;
using Android.App;
using Cirrious.CrossCore.Converters;
using Context = Android.App.Application;

namespace Beam.Agent.Droid.Converters
{
    public class CompatibilityTestRunButtonTextConverter: MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            var resources = Context.Context.Resources;
            var resourceId = Resource.String.compatibility_test_button_rerun;
            if (!value)
            {
                resourceId = Resource.String.compatibility_test_button_run;
            }
            return resources.GetText(resourceId);
        }
    }
}
