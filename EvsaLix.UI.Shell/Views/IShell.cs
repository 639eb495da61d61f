using System;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// The program's main window as the parts see it.
    /// </summary>
    public interface IShell
    {
        /// <summary>
        /// Shows the caption (e.g. the opened file) in the window's title after the program's
        /// name; null shows the name alone.
        /// </summary>
        void SetCaption(string caption);

        /// <summary>
        /// Runs the action on the window's data context when it is a <typeparamref name="T"/>;
        /// false when it is not (or the window is not built yet).
        /// </summary>
        bool TryPerformOnDataContext<T>(Action<T> action);
    }
}
