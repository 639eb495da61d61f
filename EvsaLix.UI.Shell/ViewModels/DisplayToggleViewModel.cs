using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using EvsaLix.Extensions;
using EvsaLix.UI.Views;
using ReactiveUI;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// A ribbon group of toggles, each showing or hiding a display (e.g. a workspace).
    /// </summary>
    public class DisplayToggleViewModel : ViewModelBase
    {
        public ObservableCollection<DisplayToggle> Toggles { get; } = new ObservableCollection<DisplayToggle>();

        /// <summary>
        /// Adds a toggle that follows change and calls set when the user switches it.
        /// </summary>
        public DisplayToggle AddToggle(string key, string caption, Action<bool> set, IObservable<bool> change, IconDescriptor icon, string keyTip)
        {
            if (set == null) throw new ArgumentNullException(nameof(set));
            if (change == null) throw new ArgumentNullException(nameof(change));
            var toggle = new DisplayToggle(key, caption, icon, keyTip);
            change.Subscribe(v => toggle.IsChecked = v).DisposeWith(this);
            toggle.WhenAnyValue(t => t.IsChecked).Skip(1).Subscribe(set).DisposeWith(this);
            Toggles.Add(toggle);
            return toggle;
        }

        /// <summary>
        /// Adds a toggle that shows and hides the target.
        /// </summary>
        public DisplayToggle AddToggle(string key, string caption, IVisibleAware target, IconDescriptor icon, string keyTip)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            return AddToggle(key, caption, v => target.IsVisible = v, target.VisibleChange.StartWith(target.IsVisible), icon, keyTip);
        }
    }

    public class DisplayToggle : ViewModelBase
    {
        private bool _isChecked;

        public DisplayToggle(string key, string caption, IconDescriptor icon, string keyTip)
        {
            Key = key;
            Caption = caption;
            Icon = icon;
            KeyTip = keyTip;
        }

        public string Key { get; }

        public string Caption { get; }

        public IconDescriptor Icon { get; }

        /// <summary>
        /// The key that switches the toggle from the ribbon's key tips.
        /// </summary>
        public string KeyTip { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set => UpdateProperty(ref _isChecked, value);
        }
    }
}
