/*
 * Lets a component accept a permission request result by code, reporting whether it did.
 */
using Android.Content.PM;
using Android.Runtime;

namespace Beam.Agent.Droid.Permissons
{
    public interface IPermissionResultReciver
    {
        bool TrySetRequestPermissionsResult(int code, string[] permissions, [GeneratedEnum] Permission[] grantResults);
    }
}
