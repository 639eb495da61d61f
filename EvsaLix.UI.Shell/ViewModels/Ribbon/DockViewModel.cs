using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using EvsaLix.UI.Docking;

namespace EvsaLix.UI.ViewModels.Ribbon
{
    /// <summary>
    /// The dock holding the workspaces. Its layout is the way the visible workspaces are arranged
    /// ("Horizontal": side by side, "Vertical": one above the other); a saved layout passes
    /// through the layout scrubber before it is applied.
    /// </summary>
    public class DockViewModel : ViewModelBase
    {
        private IDockLayoutScrubber _layoutScrubber;
        private Orientation _orientation = Orientation.Horizontal;
        private string _savedLayout;

        public ObservableCollection<RibbonElementViewModel> Workspaces { get; } = new ObservableCollection<RibbonElementViewModel>();

        public IDockLayoutScrubber LayoutScrubber
        {
            get => _layoutScrubber;
            set
            {
                if (UpdateProperty(ref _layoutScrubber, value))
                {
                    RestoreLayout(_savedLayout);
                }
            }
        }

        public Orientation Orientation
        {
            get => _orientation;
            set => UpdateProperty(ref _orientation, value);
        }

        /// <summary>
        /// The layout to save.
        /// </summary>
        public string SaveLayout() => Orientation.ToString();

        /// <summary>
        /// Applies a saved layout (the scrubber's default when there is none); an unknown layout
        /// leaves the arrangement as it is. A scrubber set later applies it again.
        /// </summary>
        public void RestoreLayout(string layout)
        {
            _savedLayout = layout;
            if (LayoutScrubber != null)
            {
                layout = string.IsNullOrEmpty(layout) ? LayoutScrubber.DefaultLayout : LayoutScrubber.ScrubLayout(layout);
            }

            if (Enum.TryParse(layout, out Orientation orientation))
            {
                Orientation = orientation;
            }
        }

        /// <summary>
        /// Shows every workspace again, arranged as the default layout says.
        /// </summary>
        public void ResetLayout()
        {
            Orientation = Orientation.Horizontal;
            RestoreLayout(null);
            foreach (var workspace in Workspaces)
            {
                workspace.IsVisible = true;
            }
        }
    }
}
