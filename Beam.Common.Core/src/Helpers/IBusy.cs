/*
 * A settable busy flag paired with an IsBusyChanged event for observers.
 */
using System;

namespace Beam.Common.Core.Helpers
{
    public interface IBusy
    {
        #region Events

        event EventHandler<EventArgs> IsBusyChanged;

        #endregion

        #region Properties

        bool IsBusy { get; set; }

        #endregion
    }
}
