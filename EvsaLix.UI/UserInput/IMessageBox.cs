using System.Threading.Tasks;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// Shows a message the user has to close.
    /// </summary>
    public interface IMessageBox
    {
        Task ShowAsync(string message, string caption, MessageBoxChoices choices, MessageBoxIcon icon);
    }
}
