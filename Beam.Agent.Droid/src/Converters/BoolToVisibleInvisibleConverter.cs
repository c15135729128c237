/*
 * Maps a bound bool to a view state: true shows the view, and false makes it Invisible, which
 * hides it but keeps its layout space.
 */
using Android.Views;
using System;
using System.Globalization;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.CrossCore.Converters;

namespace Beam.Agent.Droid.Converters
{
    public class BoolToVisibleInvisibleConverter:MvxValueConverter<bool, ViewStates>
    {
        protected override ViewStates Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return value ? ViewStates.Visible : ViewStates.Invisible;
        }
    }
}
