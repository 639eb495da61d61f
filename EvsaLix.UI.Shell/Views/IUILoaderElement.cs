using System.Threading.Tasks;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// Puts a part's screens into the shell: every loader is pre-loaded first (in the order they
    /// were registered), then each is loaded.
    /// </summary>
    public interface IUILoaderElement
    {
        Task PreLoad(IRibbonUIBuilder builder);

        Task Load(IRibbonUIBuilder builder);
    }
}
