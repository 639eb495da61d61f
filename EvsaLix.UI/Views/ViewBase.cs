using System.Windows;
using System.Windows.Controls;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// Base of the views: the view model is the data context, and a subclass hears when it
    /// changes.
    /// </summary>
    public abstract class ViewBase : UserControl
    {
        protected ViewBase()
        {
            DataContextChanged += (sender, args) => OnViewModelChanged();
        }

        public object CurrentViewModel => DataContext;

        protected virtual void OnViewModelChanged()
        {
        }
    }
}
