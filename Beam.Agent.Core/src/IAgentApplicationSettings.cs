using Beam.Agent.Core.SelfTest;

namespace Beam.Agent.Core
{
    public interface IAgentApplicationSettings
    {
        string AgentAppId { get; set; }

        string PreferredConversationThreadProvider { get; set; }

        bool SendCrashReports { get; set; }

        /// <summary>
        /// Phone number used by the compatibility test for its test message.
        /// </summary>
        string CompatibilityTestPhoneNumber { get; set; }

        bool CompatibilityTestCancelled { get; set; }

        bool IsFirstRun { get; }

        bool UserDeclineInvestigationRequests { get; set; }

        string KnownBugRequests { get; set; }

        /// <summary>
        /// TestItem Anchor with HasPassed == null
        /// </summary>
        string PhoneSpecificVerificationAnchor { get; set; }

        /// <summary>
        /// Each verification setting holds the last stored result of one compatibility test item.
        /// </summary>
        CompatibilityTestResultEnum PhoneSpecificVerification { get; set; }

        CompatibilityTestResultEnum SendSmsVerification { get; set; }

        CompatibilityTestResultEnum ReadSmsVerification { get; set; }

        CompatibilityTestResultEnum SendSmsNotificationVerification { get; set; }

        CompatibilityTestResultEnum ReceiveSmsNotificationVerification { get; set; }

        /// <summary>
        /// BE client can check this version before sending some unsupported commands
        /// </summary>
        int ClientProtocolVersion { get; set; }

        /// <summary>
        /// This data is tracked when there is a new BLE connection.
        /// SDK library name and version
        /// </summary>
        string ClientSdkVersion { get; set; }

        bool IsRegisteredAsTestDevice { get; set; }

        bool IsTestModeUnlocked { get; set; }

        /// <summary>
        /// Advanced devices logging (user-controlled toggle)
        /// </summary>
        bool EnableLogging { get; set; }

        /// <summary>
        /// Last version of PrivacyPolicy, confirmed by user
        /// New policy version causes app logout
        /// </summary>
        bool PrivacyPolicyConfirmed { get; set; }
    }
}
