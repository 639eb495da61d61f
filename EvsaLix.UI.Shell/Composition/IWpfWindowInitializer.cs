using System.Windows;

namespace EvsaLix.Composition
{
    /// <summary>
    /// Prepares the shell window before it is first shown.
    /// </summary>
    public interface IWpfWindowInitializer
    {
        void Initialize(Window window);
    }
}
