using System.Collections.Generic;
using System.Threading.Tasks;

namespace Beam.Common.Core.Sms
{
    /// <summary>
    /// Several providers exist, one per device layout, gathered by
    /// IConversationThreadProviderBuilder.
    /// </summary>
    public interface IConversationThreadProvider
    {

        #region Properties

        /// <summary>
        /// Gets some different choice for some different manufacturs
        /// The <see cref="IConversationThreadProvider"/> has this hardcoded for each version of android
        /// </summary>
        /// <value>The first choice.</value>
        List<string> FirstChoiceForManufacturers { get; }
        #endregion
        #region Methods

        Task<List<ConversationThread>> GetConversationThreads();

        Task<ConversationThread> GetConversationThread(int conversationId);
        #endregion


    }
}
