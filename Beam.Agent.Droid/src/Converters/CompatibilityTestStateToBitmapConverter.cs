/*
 * Turns a self-test item's outcome into a status icon bitmap for binding. The icon is chosen from
 * the TestItem passed as the converter parameter, then decoded from the app's raw drawable
 * resource.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding;
using Beam.Agent.Core.SelfTest;
using Context = Android.App.Application;

namespace Beam.Agent.Droid.Converters
{
    public class CompatibilityTestStateToBitmapConverter : MvxValueConverter<bool, Bitmap>
    {
        protected override Bitmap Convert(bool value, Type targetType, Object parameter, CultureInfo culture)
        {
            var resourceId = Resource.Drawable.BGIcon_Grey_2;
            // Without a TestItem parameter, or while the test is not completed, the grey icon
            // stays. Example: completed, not passed but partly passed gives Icon_Middle; completed
            // and neither passed nor partly passed gives Icon_Negative.
            if (parameter is TestItem testItem)
            {
                if (testItem.IsCompleted)
                {
                    if (testItem.Passed)
                    {
                        resourceId = Resource.Drawable.Icon_Positive;
                    }
                    else if (testItem.PartlyPassed)
                    {
                        resourceId = Resource.Drawable.Icon_Middle;
                    }
                    else
                    {
                        resourceId = Resource.Drawable.Icon_Negative;
                    }
                }
            }

            var options = new BitmapFactory.Options
            {
                InPurgeable = true,
                InInputShareable = false
            };

            Bitmap background;

            var resources = Context.Context.Resources;
            // The stream is disposed once decoding ends; a null stream is traced as a binding
            // warning, and the view then gets a null bitmap.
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
