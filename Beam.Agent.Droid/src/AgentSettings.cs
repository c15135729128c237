using System;
using Beam.Agent.Core;
using Beam.Agent.Core.SelfTest;
using Beam.Common.Core.Helpers;

namespace Beam.Agent.Droid
{
    /// <summary>
    /// This is a wrapper around all the android settings, and the
    /// defaults for them
    /// </summary>
    public class AgentSettings : SettingsBase, IAgentApplicationSettings
    {
        /// <summary>
        /// Retrieves whether this application instance is running for the first time
        /// </summary>
        public bool IsFirstRun => GetValueOrDefault(AgentAppIdKey, AgentAppIdDefault) == AgentAppIdDefault ||
                                  _newIdGenerated;

        /// <summary>
        /// Whether to not participate in the investigation requests
        /// </summary>
        public bool UserDeclineInvestigationRequests
        {
            // Stored as a bool under its own key; false until the user declines.
            get => GetValueOrDefault(UserDeclineInvestigationRequestsKey, UserDeclineInvestigationRequestsDefault);
            set => AddOrUpdateValue(UserDeclineInvestigationRequestsKey, value);
        }

        /// <summary>
        /// List of known bugs on beam as a base64 encrypted string
        /// that has been compressed using GZip
        /// </summary>
        public string KnownBugRequests
        {
            // Returns an empty string when nothing has been stored yet; callers must handle an
            // empty value before decoding.
            get => GetValueOrDefault(KnownBugRequestsKey, string.Empty);
            set => AddOrUpdateValue(KnownBugRequestsKey, value);
        }

        /// <summary>
        /// Set only by the AgentAppId getter when it creates an id, so IsFirstRun stays true for
        /// the rest of this instance even after the id is saved.
        /// </summary>
        private bool _newIdGenerated;

        /// <summary>
        /// Gets the agent app ID to use. If it does not exist then it is generated
        /// </summary>
        public string AgentAppId
        {
            get
            {
                // The all-zero Guid string acts as the "no id yet" marker, so a stored value equal
                // to it is treated as missing.
                var toReturn = GetValueOrDefault(AgentAppIdKey, AgentAppIdDefault);
                if (toReturn != AgentAppIdDefault) return toReturn;

                // Must be set before saving; once the new id is stored, IsFirstRun can no longer
                // detect the first run from the stored value alone.
                _newIdGenerated = true;
                // Guid.ToString() gives the 36-character hyphenated form, the same format as the
                // default marker.
                toReturn = Guid.NewGuid().ToString();

                AddOrUpdateValue(AgentAppIdKey, toReturn);
                return toReturn;
            }
            // Setting the id directly does not touch _newIdGenerated, and storing the all-zero
            // Guid string makes the next read generate a fresh id.
            set => AddOrUpdateValue(AgentAppIdKey, value);
        }

        /// <summary>
        /// Get or set the preferred conversation thread provider
        /// </summary>
        public string PreferredConversationThreadProvider
        {
            // The key constant keeps its misspelling; renaming it would orphan values already
            // stored under the old key.
            get => GetValueOrDefault(PrefferedConversationThreadProviderKey, string.Empty);
            set => AddOrUpdateValue(PrefferedConversationThreadProviderKey, value);
        }

        /// <summary>
        /// Has the privacy policy been confirmed?
        /// </summary>
        public bool PrivacyPolicyConfirmed
        {
            // Defaults to false, so a fresh install always starts unconfirmed.
            get => GetValueOrDefault(PrivacyPolicyConfirmedKey, false);
            set => AddOrUpdateValue(PrivacyPolicyConfirmedKey, value);
        }

        /// <summary>
        /// Gets or sets whether to send crash reports (and other metrics) or not
        /// </summary>
        public bool SendCrashReports
        {
            // Defaults to true, so reporting starts on a fresh install unless the user turns it
            // off.
            get => GetValueOrDefault(SendCrashReportsKey, SendCrashReportsDefault);
            set => AddOrUpdateValue(SendCrashReportsKey, value);
        }

        /// <summary>
        /// Gets or sets the compatibility test phone number.
        /// This is used during testing to get confirmation from
        /// someone who is on the phone that the user should be able
        /// to see a call / send an SMS there.
        /// </summary>
        public string CompatibilityTestPhoneNumber
        {
            get => GetValueOrDefault(CompatibilityTestPhoneNumberKey, CompatibilityTestPhoneNumberDefault);
            set => AddOrUpdateValue(CompatibilityTestPhoneNumberKey, value);
        }

        /// <summary>
        /// Gets or sets whether the compatibility test was cancelled 
        /// </summary>
        public bool CompatibilityTestCancelled
        {
            get => GetValueOrDefault(CompatibilityTestCancelledKey, CompatibilityTestCancelledDefault);
            set => AddOrUpdateValue(CompatibilityTestCancelledKey, value);
        }

        /// <summary>
        /// Gets or sets the date when the compatibility test was run.
        /// This is used to determine whether we should re-run the compatibility
        /// test or just ignore any results since test was taken before base-time-date
        /// </summary>
        public string PhoneSpecificVerificationAnchor
        {
            // Stored as a string, not a date; an empty string means no test has been run.
            get => GetValueOrDefault(PhoneSpecificVerificationAnchorKey, PhoneSpecificVerificationAnchorDefault);
            set => AddOrUpdateValue(PhoneSpecificVerificationAnchorKey, value);
        }

        /// <summary>
        /// Gets or sets the result of the phone specific verification test
        /// </summary>
        public CompatibilityTestResultEnum PhoneSpecificVerification
        {
            // Enum results are stored as ints; 0 is the default, so whatever enum member has value
            // 0 is the result before any test runs.
            get => (CompatibilityTestResultEnum) GetValueOrDefault(PhoneSpecificVerificationKey,
                PhoneSpecificVerificationDefault);
            // Changing the numeric values of CompatibilityTestResultEnum would change the meaning
            // of results already stored.
            set => AddOrUpdateValue(PhoneSpecificVerificationKey, (int) value);
        }

        /// <summary>
        /// Gets or sets the result of the send sms verification test
        /// </summary>
        public CompatibilityTestResultEnum SendSmsVerification
        {
            get => (CompatibilityTestResultEnum) GetValueOrDefault(SendSmsVerificationKey, SendSmsVerificationDefault);
            set => AddOrUpdateValue(SendSmsVerificationKey, (int) value);
        }

        /// <summary>
        /// Gets or sets the result of the read incoming sms verification test
        /// </summary>
        public CompatibilityTestResultEnum ReadSmsVerification
        {
            get => (CompatibilityTestResultEnum) GetValueOrDefault(ReadSmsVerificationKey, ReadSmsVerificationDefault);
            set => AddOrUpdateValue(ReadSmsVerificationKey, (int) value);
        }

        /// <summary>
        /// Gets or sets the result of the send sms notification verification test
        /// </summary>
        public CompatibilityTestResultEnum SendSmsNotificationVerification
        {
            get => (CompatibilityTestResultEnum) GetValueOrDefault(SendSmsNotificationVerificationKey,
                SendSmsNotificationVerificationDefault);
            set => AddOrUpdateValue(SendSmsNotificationVerificationKey, (int) value);
        }

        /// <summary>
        /// Gets or sets the result of the receive sms notification verification test
        /// </summary>
        public CompatibilityTestResultEnum ReceiveSmsNotificationVerification
        {
            get => (CompatibilityTestResultEnum) GetValueOrDefault(ReceiveSmsNotificationVerificationKey,
                ReceiveSmsNotificationVerificationDefault);
            set => AddOrUpdateValue(ReceiveSmsNotificationVerificationKey, (int) value);
        }

        /// <summary>
        /// Gets or sets the api call protocol version to use
        /// </summary>
        public int ClientProtocolVersion
        {
            // 0 is returned until a protocol version has been stored.
            get => GetValueOrDefault(ClientProtocolVersionKey, ClientProtocolVersionDefault);
            set => AddOrUpdateValue(ClientProtocolVersionKey, value);
        }

        /// <summary>
        /// Gets or sets the api call sdk version to use
        /// </summary>
        public string ClientSdkVersion
        {
            get => GetValueOrDefault(ClientSdkVersionKey, ClientSdkVersionDefault);
            set => AddOrUpdateValue(ClientSdkVersionKey, value);
        }

        /// <summary>
        /// Is this device registered as a test device
        /// </summary>
        public bool IsRegisteredAsTestDevice
        {
            get => GetValueOrDefault(IsRegisteredAsTestDeviceKey, false);
            set => AddOrUpdateValue(IsRegisteredAsTestDeviceKey, value);
        }

        /// <summary>
        /// Has the user input the pass code to unlock the test mode?
        /// </summary>
        public bool IsTestModeUnlocked
        {
            get => GetValueOrDefault(IsTestModeUnlockedKey, false);
            set => AddOrUpdateValue(IsTestModeUnlockedKey, value);
        }

        /// <summary>
        /// Whether logging should be used or not
        /// </summary>
        public bool EnableLogging
        {
            get => GetValueOrDefault(EnableLoggingKey, false);
            set => AddOrUpdateValue(EnableLoggingKey, value);
        }

        /// <summary>
        /// Values are read and written straight through SettingsBase on every access; nothing is
        /// cached here except _newIdGenerated.
        /// </summary>
        public AgentSettings()
        {
        }


        /// <summary>
        /// These key strings are the persisted storage names; changing one loses the value saved
        /// under it.
        /// </summary>
        public const string AgentAppIdKey = "AgentAppId_key";
        public const string PrefferedConversationThreadProviderKey = "PrefferedConversationThreadProvider_key";
        public const string SendCrashReportsKey = "SendCrashReports_key";
        public const string CompatibilityTestPhoneNumberKey = "CompatibilityTestPhoneNumber_key";
        public const string PhoneSpecificVerificationKey = "PhoneSpecificVerification_key";
        public const string SendSmsVerificationKey = "SendSmsVerification_key";
        public const string ReadSmsVerificationKey = "ReadSmsVerification_key";
        public const string SendSmsNotificationVerificationKey = "SendSmsNotificationVerification_key";
        public const string ReceiveSmsNotificationVerificationKey = "ReceiveSmsNotificationVerification_key";
        public const string CompatibilityTestCancelledKey = "CompatibilityTestCancelled_key";
        public const string PhoneSpecificVerificationAnchorKey = "PhoneSpecificVerificationAnchor_key";
        public const string ClientProtocolVersionKey = "ClientProtocolVersion_key";
        public const string PrivacyPolicyConfirmedKey = "PrivacyPolicyConfirmed_key";
        /// <summary>
        /// The stored key name ends in "Default_key" even though it holds the current value; keep
        /// it as is for existing data.
        /// </summary>
        public const string ClientSdkVersionKey = "ClientSdkVersionDefault_key";
        public const string UserDeclineInvestigationRequestsKey = "UserDeclineInvestigationRequests_key";
        public const string KnownBugRequestsKey = "KnownBugRequestsKey_key";
        public const string IsTestModeUnlockedKey = "IsTestModeUnlocked_key";
        public const string IsRegisteredAsTestDeviceKey = "IsRegisteredAsTestDevice_key";
        public const string EnableLoggingKey = "EnableLogging_key";

        /// <summary>
        /// Initialised in the static constructor because Guid.Empty.ToString() is not a
        /// compile-time constant.
        /// </summary>
        private static readonly string AgentAppIdDefault;
        private const bool SendCrashReportsDefault = true;
        private static readonly string CompatibilityTestPhoneNumberDefault;
        private static readonly string PhoneSpecificVerificationAnchorDefault;
        private const int PhoneSpecificVerificationDefault = 0;
        private const int SendSmsVerificationDefault = 0;
        private const int ReadSmsVerificationDefault = 0;
        private const int SendSmsNotificationVerificationDefault = 0;
        private const int ReceiveSmsNotificationVerificationDefault = 0;
        private const bool CompatibilityTestCancelledDefault = false;
        private const bool UserDeclineInvestigationRequestsDefault = false;
        private const int ClientProtocolVersionDefault = 0;
        private static readonly string ClientSdkVersionDefault;

        /// <summary>
        /// Static constructor to set up other defaults
        /// </summary>
        static AgentSettings()
        {
            // Yields "00000000-0000-0000-0000-000000000000", the marker AgentAppId compares
            // against.
            AgentAppIdDefault = Guid.Empty.ToString();
            CompatibilityTestPhoneNumberDefault = string.Empty;
            PhoneSpecificVerificationAnchorDefault = string.Empty;
            ClientSdkVersionDefault = string.Empty;
        }
    }
}
