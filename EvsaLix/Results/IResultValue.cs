namespace EvsaLix.Results
{
    /// <summary>
    /// One value in an <see cref="IResultValueCollection"/>; its text is its ToString.
    /// </summary>
    public interface IResultValue
    {
    }
}
