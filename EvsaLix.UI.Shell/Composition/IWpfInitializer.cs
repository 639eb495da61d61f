using System.Windows;

namespace EvsaLix.Composition
{
    /// <summary>
    /// Prepares the WPF application before the shell window is built (e.g. merges resources).
    /// </summary>
    public interface IWpfInitializer
    {
        void Initialize(System.Windows.Application application);
    }
}
