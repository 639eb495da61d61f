using System;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// Shows alerts over the window until they are taken down.
    /// </summary>
    public interface IAlertBar
    {
        /// <summary>
        /// Shows the alert; disposing the result takes it down.
        /// </summary>
        IDisposable ShowAlert(AlertMessage message, UserInputPriority priority = UserInputPriority.Normal);
    }
}
