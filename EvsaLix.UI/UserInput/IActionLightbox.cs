using System;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// A lightbox with a text and a row of action buttons.
    /// </summary>
    public interface IActionLightbox
    {
        /// <summary>
        /// Whether the user closed the lightbox with a dismiss action.
        /// </summary>
        bool IsDismissed { get; }

        void SetContent(string content);

        /// <summary>
        /// Adds a button; choosing it closes the lightbox after running the action, and a dismiss
        /// action marks the lightbox dismissed.
        /// </summary>
        void AddAction(string text, Action<IActionLightbox> action = null, bool isDefault = false, bool isDismissAction = false);
    }
}
