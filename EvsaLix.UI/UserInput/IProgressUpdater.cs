using System;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// Shows the progress of a piece of work to the user until dismissed or disposed.
    /// </summary>
    public interface IProgressUpdater : IDisposable
    {
        bool Indeterminate { get; set; }

        bool IsCancellable { get; set; }

        bool IsCancelled { get; }

        /// <summary>
        /// The share done, from 0 to 1.
        /// </summary>
        double Progress { get; set; }

        string ProgressMessage { get; set; }

        event EventHandler Cancelled;

        void Show();

        void Dismiss();
    }
}
