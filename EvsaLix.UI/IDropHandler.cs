using GongSolutions.Wpf.DragDrop;

namespace EvsaLix.UI
{
    /// <summary>
    /// A drop target that tells whether it takes the dragged data.
    /// </summary>
    public interface IDropHandler
    {
        bool CanHandleDrop(IDropInfo dropInfo);
    }
}
