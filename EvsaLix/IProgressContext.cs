namespace EvsaLix
{
    /// <summary>
    /// One share of a piece of work whose progress a <see cref="ProgressSplitter"/> combines.
    /// </summary>
    public interface IProgressContext : IProgressChangeHandler
    {
    }
}
