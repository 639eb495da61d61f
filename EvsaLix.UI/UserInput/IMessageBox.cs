using System.Threading.Tasks;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// Shows a message the user has to close.
    /// </summary>
    public interface IMessageBox
    {
        /// <summary>
        /// Shows the message; the task ends when the user has closed it.
        /// </summary>
        Task ShowAsync(string message, string caption = null, MessageBoxChoices choices = MessageBoxChoices.OK, MessageBoxIcon icon = MessageBoxIcon.None);

        /// <summary>
        /// Shows the message without waiting for the user to close it.
        /// </summary>
        void Show(string message, string caption = null, MessageBoxChoices choices = MessageBoxChoices.OK, MessageBoxIcon icon = MessageBoxIcon.None);
    }
}
