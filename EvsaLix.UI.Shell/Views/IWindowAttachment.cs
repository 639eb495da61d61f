namespace EvsaLix.UI.Views
{
    /// <summary>
    /// Something that follows the shell window, attached once the window is built.
    /// </summary>
    public interface IWindowAttachment
    {
        void AttachToWindow(IShell shell);
    }
}
