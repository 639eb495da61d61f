using System;
using System.Threading.Tasks;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// Shows a lightbox: a message over the window with buttons for the user's choice.
    /// </summary>
    public interface ILightboxLauncher
    {
        /// <summary>
        /// Lets build fill the lightbox, shows it (after the waiting ones of the same or a higher
        /// priority), and calls closed once the user has chosen; the task ends after closed.
        /// </summary>
        Task LaunchActionLightbox(Func<IActionLightbox, Task> build, Func<IActionLightbox, Task> closed = null, UserInputPriority priority = UserInputPriority.Normal);
    }
}
