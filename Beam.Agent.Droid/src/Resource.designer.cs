#pragma warning disable 1591

namespace Beam.Agent.Droid
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.1.111")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public static void UpdateIdValues()
		{
			global::Beam.Common.Droid.Resource.String.ConnectableDiscoverable = global::Beam.Agent.Droid.Resource.String.ConnectableDiscoverable;
			global::Beam.Common.Droid.Resource.String.Connected = global::Beam.Agent.Droid.Resource.String.Connected;
			global::Beam.Common.Droid.Resource.String.Connecting = global::Beam.Agent.Droid.Resource.String.Connecting;
			global::Beam.Common.Droid.Resource.String.Disconnected = global::Beam.Agent.Droid.Resource.String.Disconnected;
			global::Beam.Common.Droid.Resource.String.LostConnection = global::Beam.Agent.Droid.Resource.String.LostConnection;
		}

		public partial class Animator
		{
			static Animator()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Animator()
			{
			}

			// aapt resource value: 0x7F020000
			public const int startup_wave_animation = 2130837504;
		}

		public partial class Drawable
		{
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable()
			{
			}

			// aapt resource value: 0x7F030000
			public const int BGIcon_Grey_2 = 2130903040;

			// aapt resource value: 0x7F030001
			public const int Icon_Middle = 2130903041;

			// aapt resource value: 0x7F030002
			public const int Icon_Negative = 2130903042;

			// aapt resource value: 0x7F030003
			public const int Icon_Positive = 2130903043;

			// aapt resource value: 0x7F030004
			public const int Notification_icon = 2130903044;

			// aapt resource value: 0x7F030005
			public const int device_icon_connected = 2130903045;

			// aapt resource value: 0x7F030006
			public const int device_icon_failed = 2130903046;

			// aapt resource value: 0x7F030007
			public const int device_icon_pairing = 2130903047;

			// aapt resource value: 0x7F030008
			public const int device_icon_search = 2130903048;

			// aapt resource value: 0x7F030009
			public const int logo = 2130903049;
		}

		public partial class Id
		{
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Id()
			{
			}

			// aapt resource value: 0x7F040000
			public const int AppVersion = 2130968576;

			// aapt resource value: 0x7F040001
			public const int ContentExplainer = 2130968577;

			// aapt resource value: 0x7F040002
			public const int DataCaption = 2130968578;

			// aapt resource value: 0x7F040003
			public const int PhoneNumber = 2130968579;

			// aapt resource value: 0x7F040004
			public const int RippleImageView = 2130968580;

			// aapt resource value: 0x7F040005
			public const int backCaption = 2130968581;

			// aapt resource value: 0x7F040006
			public const int backImage = 2130968582;

			// aapt resource value: 0x7F040007
			public const int logoImage = 2130968583;

			// aapt resource value: 0x7F040008
			public const int settingsImage = 2130968584;

			// aapt resource value: 0x7F040009
			public const int titleCaption = 2130968585;
		}

		public partial class Layout
		{
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Layout()
			{
			}

			// aapt resource value: 0x7F050000
			public const int SplashScreen = 2131034112;

			// aapt resource value: 0x7F050001
			public const int activity_device_permissions = 2131034113;

			// aapt resource value: 0x7F050002
			public const int activity_privacy_policy = 2131034114;

			// aapt resource value: 0x7F050003
			public const int activity_self_test = 2131034115;

			// aapt resource value: 0x7F050004
			public const int activity_settings = 2131034116;

			// aapt resource value: 0x7F050005
			public const int activity_startup = 2131034117;

			// aapt resource value: 0x7F050006
			public const int activity_title = 2131034118;
		}

		public partial class Mipmap
		{
			static Mipmap()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Mipmap()
			{
			}

			// aapt resource value: 0x7F060000
			public const int ic_launcher = 2131099648;

			// aapt resource value: 0x7F060001
			public const int ic_launcher_round = 2131099649;
		}

		public partial class String
		{
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private String()
			{
			}

			// aapt resource value: 0x7F010000
			public const int ConnectableDiscoverable = 2130771968;

			// aapt resource value: 0x7F010001
			public const int Connected = 2130771969;

			// aapt resource value: 0x7F010002
			public const int Connecting = 2130771970;

			// aapt resource value: 0x7F010003
			public const int Disconnected = 2130771971;

			// aapt resource value: 0x7F010004
			public const int LostConnection = 2130771972;

			// aapt resource value: 0x7F010005
			public const int SendLogsEmailBody = 2130771973;

			// aapt resource value: 0x7F010006
			public const int SendLogsEmailSubject = 2130771974;

			// aapt resource value: 0x7F010007
			public const int SmsStatusViewFragmentLackRequiredPermissionsBody = 2130771975;

			// aapt resource value: 0x7F010008
			public const int SmsStatusViewFragmentLackRequiredPermissionsBodyIfEmpty = 2130771976;

			// aapt resource value: 0x7F010009
			public const int SupportEmailAddress = 2130771977;

			// aapt resource value: 0x7F01000A
			public const int Unknown = 2130771978;

			// aapt resource value: 0x7F01000B
			public const int app_name = 2130771979;

			// aapt resource value: 0x7F01000C
			public const int app_title = 2130771980;

			// aapt resource value: 0x7F01000D
			public const int compatibility_test_button_rerun = 2130771981;

			// aapt resource value: 0x7F01000E
			public const int compatibility_test_button_run = 2130771982;

			// aapt resource value: 0x7F01000F
			public const int connection_connected_message = 2130771983;

			// aapt resource value: 0x7F010010
			public const int connection_disconnected_message = 2130771984;

			// aapt resource value: 0x7F010011
			public const int connection_hold_down_connection_message = 2130771985;

			// aapt resource value: 0x7F010012
			public const int no_email_client = 2130771986;

			// aapt resource value: 0x7F010013
			public const int notification_client_update_needed = 2130771987;

			// aapt resource value: 0x7F010014
			public const int notification_client_update_needed_title = 2130771988;

			// aapt resource value: 0x7F010015
			public const int notification_message_connected = 2130771989;

			// aapt resource value: 0x7F010016
			public const int notification_message_starting = 2130771990;

			// aapt resource value: 0x7F010017
			public const int permission_notification_text = 2130771991;

			// aapt resource value: 0x7F010018
			public const int permission_notification_title = 2130771992;

			// aapt resource value: 0x7F010019
			public const int permissions_open_settings = 2130771993;

			// aapt resource value: 0x7F01001A
			public const int permissions_text = 2130771994;

			// aapt resource value: 0x7F01001B
			public const int permissions_title = 2130771995;

			// aapt resource value: 0x7F01001C
			public const int privacy_policy_accept = 2130771996;

			// aapt resource value: 0x7F01001D
			public const int privacy_policy_text = 2130771997;

			// aapt resource value: 0x7F01001E
			public const int self_test_details = 2130771998;

			// aapt resource value: 0x7F01001F
			public const int self_test_phone_number = 2130771999;

			// aapt resource value: 0x7F010020
			public const int self_test_phone_number_hint = 2130772000;

			// aapt resource value: 0x7F010021
			public const int self_test_receive_started = 2130772001;

			// aapt resource value: 0x7F010022
			public const int self_test_reset = 2130772002;

			// aapt resource value: 0x7F010023
			public const int self_test_result_failed = 2130772003;

			// aapt resource value: 0x7F010024
			public const int self_test_result_partly_passed = 2130772004;

			// aapt resource value: 0x7F010025
			public const int self_test_result_passed = 2130772005;

			// aapt resource value: 0x7F010026
			public const int self_test_title = 2130772006;

			// aapt resource value: 0x7F010027
			public const int send_logs_title = 2130772007;

			// aapt resource value: 0x7F010028
			public const int settings_data_caption = 2130772008;

			// aapt resource value: 0x7F010029
			public const int settings_enable_logging = 2130772009;

			// aapt resource value: 0x7F01002A
			public const int settings_run_self_test = 2130772010;

			// aapt resource value: 0x7F01002B
			public const int settings_send_crash_reports = 2130772011;

			// aapt resource value: 0x7F01002C
			public const int settings_send_logs = 2130772012;

			// aapt resource value: 0x7F01002D
			public const int settings_test_device = 2130772013;

			// aapt resource value: 0x7F01002E
			public const int startup_bluetooth = 2130772014;

			// aapt resource value: 0x7F01002F
			public const int startup_bluetooth_off = 2130772015;

			// aapt resource value: 0x7F010030
			public const int startup_device_name = 2130772016;

			// aapt resource value: 0x7F010031
			public const int startup_make_discoverable = 2130772017;
		}

		public partial class Style
		{
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style()
			{
			}

			// aapt resource value: 0x7F070000
			public const int Theme_Splash = 2131165184;

			// aapt resource value: 0x7F070001
			public const int Theme_StartupView = 2131165185;
		}

		public partial class Xml
		{
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}

			// aapt resource value: 0x7F080000
			public const int file_paths = 2131230720;
		}
	}
}
#pragma warning restore 1591
