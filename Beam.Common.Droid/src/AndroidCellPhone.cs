/*
 * Reports the device manufacturer straight from Android's build information.
 */
using Android.OS;
using Beam.Common.Core;

namespace Beam.Common.Droid
{

    public class AndroidCellPhone : ICellPhone
    {
        public string Manufacturer { get { return Build.Manufacturer; } }
    }
}
