/*
 * Binding converter that turns a device connection state into a localized label from the
 * application's string resources.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Beam.Common.Core.Connection;
using Cirrious.CrossCore.Converters;
using System;
using System.Globalization;

namespace Beam.Common.Droid.Converters
{
    public class ConnectionStateToTextConverter : MvxValueConverter<DeviceConnectionState, string>
    {
        protected override string Convert(DeviceConnectionState value, Type targetType, object parameter,
            CultureInfo culture)
        {
            var context = Application.Context;
            Resources resources = context.Resources;

            switch (value)
            {
                case DeviceConnectionState.Connected:
                    return resources.GetString(Resource.String.Connected);
                case DeviceConnectionState.Connecting:
                    return resources.GetString(Resource.String.Connecting);
                case DeviceConnectionState.ConnectableDiscoverable:
                    return resources.GetString(Resource.String.ConnectableDiscoverable);
                case DeviceConnectionState.LostConnection:
                    return resources.GetString(Resource.String.LostConnection);
                // Every state without its own case, Disconnected included, shows the Disconnected
                // text.
                default:
                    return resources.GetString(Resource.String.Disconnected);
            }
        }
    }
}
