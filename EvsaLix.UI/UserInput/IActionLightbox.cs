using System;
using System.Windows.Input;
using EvsaLix.UI.Templating;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// A lightbox with a caption, a text or a view, and a row of action buttons.
    /// </summary>
    public interface IActionLightbox
    {
        /// <summary>
        /// Whether the user closed the lightbox with a dismiss action.
        /// </summary>
        bool IsDismissed { get; }

        string Caption { get; set; }

        void SetContent(string content);

        /// <summary>
        /// Shows the view model through the template instead of a text.
        /// </summary>
        void SetContent(object viewModel, UITemplate template);

        /// <summary>
        /// Adds a button; choosing it closes the lightbox after running the action. A dismiss
        /// action (or the one added as the close button) marks the lightbox dismissed. The default
        /// button (isDefault, primaryAction or isFocused) is the one Enter chooses.
        /// </summary>
        void AddAction(string text, Action<IActionLightbox> action = null, bool isDefault = false, bool dismissAction = false, IconDescriptor icon = null, bool addAsCloseButton = false, bool primaryAction = false, bool isFocused = false);

        /// <summary>
        /// Adds a button like the other AddAction, enabled only while canExecute last gave true.
        /// </summary>
        void AddAction(string text, Action<IActionLightbox> action, IObservable<bool> canExecute, bool isDefault = false, bool dismissAction = false);

        /// <summary>
        /// Adds a button that only closes the lightbox; a cancel action marks it dismissed.
        /// </summary>
        void AddAction(string text, bool isCancelAction, bool isDefault = false);

        /// <summary>
        /// Adds a button that runs the command and closes the lightbox; it is enabled while the
        /// command can run.
        /// </summary>
        void AddAction(string text, ICommand command);
    }
}
