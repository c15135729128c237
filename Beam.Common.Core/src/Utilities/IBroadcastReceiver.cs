/*
 * A receiver that can be registered and unregistered through paired calls.
 */
namespace Beam.Common.Core.Utilities
{
    public interface IBroadcastReceiver
    {
        #region Methods

        void RegisterBroadcastReceiver();

        void UnRegisterBroadcastReceiver();

        #endregion
    }


}
