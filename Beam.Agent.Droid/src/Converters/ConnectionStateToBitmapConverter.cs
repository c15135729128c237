/*
 * Turns a device connection state into its icon bitmap for binding, decoding the drawable from the
 * application's resources on each call.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Beam.Common.Core.Connection;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding;
using Context = Android.App.Application;

namespace Beam.Agent.Droid.Converters
{
    public class ConnectionStateToBitmapConverter : MvxValueConverter<DeviceConnectionState, Bitmap>
    {
        protected override Bitmap Convert(DeviceConnectionState value, Type targetType, Object parameter, CultureInfo culture)
        {
            int resourceId;
            // Connected, Pairing and Aborting each have their own icon; any other state value
            // falls back to the search icon.
            switch (value)
            {
                case DeviceConnectionState.Connected:
                    resourceId = Resource.Drawable.device_icon_connected;
                    break;

                case DeviceConnectionState.Pairing:
                    resourceId = Resource.Drawable.device_icon_pairing;
                    break;

                case DeviceConnectionState.Aborting:
                    resourceId = Resource.Drawable.device_icon_failed;
                    break;
                    
                default:
                    resourceId = Resource.Drawable.device_icon_search;
                    break;
            }

            var options = new BitmapFactory.Options
            {
                InPurgeable = true,
                InInputShareable = false
            };

            Bitmap background;

            var resources = Context.Context.Resources;
            // The bitmap is decoded anew on every call and not cached. A missing stream logs a
            // binding warning and returns null, so the bound view shows no bitmap.
            using (var backgroundStream = resources.OpenRawResource(resourceId))
            {
                if (backgroundStream == null)
                {
                    MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Could not find a drawable with id '" + resourceId + "'");
                    return null;
                }

                background = BitmapFactory.DecodeStream(backgroundStream, null, options);
            }

            return background;
        }
    }
}
