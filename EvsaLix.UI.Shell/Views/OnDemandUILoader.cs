/*
 * Pairs a loaded loader with the ribbon builder scope it built through. The four toggles show,
 * hide, enable or disable each element that scope lists as built. They finish synchronously: each
 * sets the flag on the elements and returns a completed task.
 */
using System.Threading.Tasks;
using EvsaLix.UI.Shell;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// A loader an on-demand UI builder has loaded, with what it built.
    /// </summary>
    public sealed class OnDemandUILoader
    {
        internal OnDemandUILoader(IUILoaderElement loader, RibbonUIBuilder scope)
        {
            Loader = loader;
            Scope = scope;
        }

        public IUILoaderElement Loader { get; }

        /// <summary>
        /// Internal, so code outside this assembly sees only the loader and the toggles, not the
        /// scope.
        /// </summary>
        internal RibbonUIBuilder Scope { get; }

        public Task Enable() => SetEnabled(true);

        public Task Disable() => SetEnabled(false);

        public Task Show() => SetVisible(true);

        public Task Hide() => SetVisible(false);

        private Task SetEnabled(bool isEnabled)
        {
            // Runs on the caller's thread, and the property changes are not marshalled anywhere
            // here.
            foreach (var element in Scope.BuiltElements)
            {
                element.IsEnabled = isEnabled;
            }

            return Task.CompletedTask;
        }

        private Task SetVisible(bool isVisible)
        {
            foreach (var element in Scope.BuiltElements)
            {
                element.IsVisible = isVisible;
            }

            return Task.CompletedTask;
        }
    }
}
