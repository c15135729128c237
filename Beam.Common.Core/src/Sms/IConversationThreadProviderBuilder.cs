/*
 * Builds a list of IConversationThreadProvider instances through GetProviderList.
 */
using System.Collections.Generic;

namespace Beam.Common.Core.Sms
{
    public interface IConversationThreadProviderBuilder
    {
        #region Methods

        List<IConversationThreadProvider> GetProviderList();

        #endregion

    }
}
