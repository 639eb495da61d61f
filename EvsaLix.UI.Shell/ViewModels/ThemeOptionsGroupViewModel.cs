/*
 * Offers the light and dark paper styles as one options group, and shows as selected the one the
 * active theme uses. Picking an option stores a theme identifier for it in the app settings, then
 * applies that theme to the running application.
 */
using System;
using System.Windows;
using EvsaLix.Configuration;
using EvsaLix.UI.Shell;
using EvsaLix.UI.Themes;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// The colour theme option: light or dark, applied at once and remembered.
    /// </summary>
    public class ThemeOptionsGroupViewModel : OptionsGroupViewModel<PaperStyle>
    {
        private readonly IAppSettings _appSettings;

        public ThemeOptionsGroupViewModel(IAppSettings appSettings)
            : base(new[]
            {
                new OptionDescriptor<PaperStyle>(PaperStyle.Light, "Light"),
                new OptionDescriptor<PaperStyle>(PaperStyle.Dark, "Dark")
            })
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            // The preselection compares each option with the paper style of the theme that is
            // active at construction.
            ShowSelected(s => s == ThemeLoader.ActiveTheme.Identifier.PaperStyle);
        }

        protected override void OnOptionSelected(PaperStyle option)
        {
            var theme = new ThemeIdentifier(option);
            // Stored first, so the choice is kept even when there is no application to apply it
            // to.
            ShellTheme.Store(_appSettings, theme);
            if (System.Windows.Application.Current != null)
            {
                // Invoke runs the apply on the application's dispatcher thread and waits for it to
                // finish.
                System.Windows.Application.Current.Dispatcher.Invoke(() => ShellTheme.Apply(System.Windows.Application.Current, theme));
            }
        }
    }
}
