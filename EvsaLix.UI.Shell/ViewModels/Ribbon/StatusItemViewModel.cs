using EvsaLix.UI.Ribbon;

namespace EvsaLix.UI.ViewModels.Ribbon
{
    /// <summary>
    /// An item of the status bar showing its content.
    /// </summary>
    public class StatusItemViewModel<T> : RibbonElementViewModel where T : class
    {
        public StatusItemViewModel(string key, RibbonStatusSide side, T content)
            : base(key)
        {
            Side = side;
            Content = content;
        }

        public RibbonStatusSide Side { get; }

        public T Content { get; }
    }
}
