/*
 * Declares the Bluetooth scan and connect permissions as one Xamarin.Essentials permission, which
 * SplashScreen requests on Android 12 and later.
 */
using System.Collections.Generic;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace Beam.Agent.Droid
{
	public class BlePermission : BasePlatformPermission
	{
		public override (string androidPermission, bool isRuntime)[] RequiredPermissions
		{
			get
			{
				// Both entries are marked as runtime permissions, so each is asked for while the
				// app runs.
				var permissions = new List<(string permission, bool runtimeOnly)>();
				permissions.Add((global::Android.Manifest.Permission.BluetoothScan, true));
				permissions.Add((global::Android.Manifest.Permission.BluetoothConnect, true));

				return permissions.ToArray();
			}
		}
	}
}
