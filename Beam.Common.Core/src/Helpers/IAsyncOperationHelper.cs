/*
 * Chains asynchronous operations, each taking a Task argument and returning a Task; CancelChain
 * cancels, and Token exposes a CancellationToken.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Beam.Common.Core.Helpers
{
    public interface IAsyncOperationHelper
    { 
        #region Properties

        CancellationToken Token { get; }

        #endregion

        #region Method

        Task ChainAsyncOperation(Func<Task, Task> operation);

        void CancelChain();

        #endregion

    }
}
