using System;
using EvsaLix.UI.Templating;

namespace EvsaLix.UI.Templates
{
    /// <summary>
    /// The templates of the shell's own groups.
    /// </summary>
    public static class ClientUITemplates
    {
        /// <summary>
        /// A <see cref="ViewModels.DisplayToggleViewModel"/>: its toggles.
        /// </summary>
        public static UITemplate DisplayToggle { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/EvsaLix.UI.Shell;component/Templates/DisplayToggle.xaml", UriKind.Absolute));

        /// <summary>
        /// An options group (<see cref="ViewModels.OptionsGroupViewModel{T}"/>): its choices.
        /// </summary>
        public static UITemplate Options { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/EvsaLix.UI.Shell;component/Templates/Options.xaml", UriKind.Absolute));
    }
}
