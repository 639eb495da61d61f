namespace EvsaLix
{
    /// <summary>
    /// Told how far a piece of work has come.
    /// </summary>
    public interface IProgressChangeHandler
    {
        void HandleProgressChange(Progress progress);
    }
}
