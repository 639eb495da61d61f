using System;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// A view model that knows whether its view is shown.
    /// </summary>
    public interface IVisibleAware
    {
        bool IsVisible { get; set; }

        IObservable<bool> VisibleChange { get; }
    }
}
