using System;
using EvsaLix.UI.UserInput;

namespace EvsaLix.UI.Configuration.Tests
{
    /// <summary>
    /// A progress display that shows nothing and is never cancelled (linked into the other test
    /// projects that run file operations).
    /// </summary>
    internal sealed class SilentProgress : IProgressUpdater, IProgressChangeHandler
    {
        public bool Indeterminate { get; set; }

        public bool IsCancellable { get; set; }

        public bool IsCancelled => false;

        public double Progress { get; set; }

        public string ProgressMessage { get; set; }

        public event EventHandler Cancelled { add { } remove { } }

        public void Show()
        {
        }

        public void Dismiss()
        {
        }

        public void Dispose()
        {
        }

        public void HandleProgressChange(Progress progress)
        {
            Progress = progress.Percentage;
        }
    }
}
