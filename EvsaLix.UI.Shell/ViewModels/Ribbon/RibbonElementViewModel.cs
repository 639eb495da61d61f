using EvsaLix.UI.Templating;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;

namespace EvsaLix.UI.ViewModels.Ribbon
{
    /// <summary>
    /// An element a loader put into the shell: a group, a backstage button, a status item or a
    /// workspace. Its content (where it has one) is shown through its template.
    /// </summary>
    public abstract class RibbonElementViewModel : ViewModelBase
    {
        private string _caption;
        private UITemplate _template;
        private ContextualToolTip _toolTip;
        private bool _isVisible = true;
        private bool _isEnabled = true;

        protected RibbonElementViewModel(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public int SortOrder { get; set; }

        public string Caption
        {
            get => _caption;
            set => UpdateProperty(ref _caption, value);
        }

        public UITemplate Template
        {
            get => _template;
            set => UpdateProperty(ref _template, value);
        }

        public ContextualToolTip ToolTip
        {
            get => _toolTip;
            set => UpdateProperty(ref _toolTip, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => UpdateProperty(ref _isVisible, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => UpdateProperty(ref _isEnabled, value);
        }
    }
}
