/*
 * Shows long and short messages, and confirm dialogs that pass the user's choice as a bool to a
 * callback, with or without a cancel label.
 */
using System;

namespace Beam.Common.Core
{
    public interface IMessageBox
    {
        void ShowMessage(string message);

        void ShowShortMessage(string message);

        void ShowConfirmDialog(string caption, string text, string confirm, Action<bool> callback);

        void ShowConfirmDialog(string caption, string text, string confirm, string cancel, Action<bool> callback);
    }
}
