namespace Fenreria.TreePattern.Interfaces
{
    /// <summary>
    /// A key that names one callback instance.
    /// </summary>
    public interface IUniqueKey
    {
        string UniqueKey { get; }
    }
}
