/*
 * Supplies an IConversationProvider through a parameterless Get.
 */
namespace Beam.Common.Core.Sms
{
    public interface IConversationProviderFactory
    {
        IConversationProvider Get();
    }
}
