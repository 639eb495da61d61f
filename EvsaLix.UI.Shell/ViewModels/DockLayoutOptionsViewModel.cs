/*
 * Ties the layout option to the dock and the app settings. The constructor marks the option
 * matching the dock's current orientation. Choosing an option resets the dock, applies the
 * orientation and stores the dock's saved layout.
 */
using System;
using System.Windows.Controls;
using EvsaLix.Configuration;
using EvsaLix.UI.ViewModels.Ribbon;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// The window layout option: the workspaces side by side or one above the other, applied at
    /// once and remembered; choosing either shows every workspace again.
    /// </summary>
    public class DockLayoutOptionsViewModel : OptionsGroupViewModel<Orientation>
    {
        internal const string LayoutKey = "Layout";
        internal static readonly SettingPath LayoutPath = SettingPath.Create("Shell", "Dock");
        private readonly IAppSettings _appSettings;
        private readonly DockViewModel _dock;

        public DockLayoutOptionsViewModel(IAppSettings appSettings, RibbonHostViewModel ribbonHost)
            : base(new[]
            {
                new OptionDescriptor<Orientation>(Orientation.Horizontal, "Side by side"),
                new OptionDescriptor<Orientation>(Orientation.Vertical, "One above the other")
            })
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _dock = (ribbonHost ?? throw new ArgumentNullException(nameof(ribbonHost))).Dock;
            // ShowSelected skips OnOptionSelected, so building this group does not reset the dock
            // or write the setting.
            ShowSelected(o => o == _dock.Orientation);
        }

        protected override void OnOptionSelected(Orientation option)
        {
            // ResetLayout sets the orientation itself, so it must run before the chosen
            // orientation is applied. The stored value is then the orientation's name, e.g.
            // "Vertical".
            _dock.ResetLayout();
            _dock.Orientation = option;
            _appSettings.SetValue(LayoutPath, LayoutKey, _dock.SaveLayout());
        }
    }
}
