using System.Threading.Tasks;
using EvsaLix.Extensions;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// Base of the loaders: nothing to pre-load unless overridden; disposed when the shell closes
    /// (or an on-demand builder unloads it).
    /// </summary>
    public abstract class RibbonUILoader : AsyncDisposableBase, IUILoaderElement
    {
        public virtual Task PreLoad(IRibbonUIBuilder builder)
        {
            return Task.CompletedTask;
        }

        public abstract Task Load(IRibbonUIBuilder builder);
    }
}
