namespace Fenreria.TreePattern.Interfaces
{
    /// <summary>
    /// Marks a change callback. Each service defines its own change interface deriving from this
    /// one and calls its listeners through it.
    /// </summary>
    public interface IServerChange
    {
    }
}
