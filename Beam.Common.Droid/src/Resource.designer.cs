#pragma warning disable 1591

namespace Beam.Common.Droid
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.1.111")]
	public class Resource
	{
		public Resource()
		{
		}

		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public class Attribute
		{
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Attribute()
			{
			}
		}

		public class String
		{
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private String()
			{
			}

			// aapt resource value: 0x7F010000
			public static int ConnectableDiscoverable = 2130771968;

			// aapt resource value: 0x7F010001
			public static int Connected = 2130771969;

			// aapt resource value: 0x7F010002
			public static int Connecting = 2130771970;

			// aapt resource value: 0x7F010003
			public static int Disconnected = 2130771971;

			// aapt resource value: 0x7F010004
			public static int LostConnection = 2130771972;
		}
	}
}
