namespace Fenreria.TreePattern.Interfaces
{
    /// <summary>
    /// Hands out interfaces by string key and takes new ones.
    /// </summary>
    public interface ISupportInterfaceX : ISupportGetInterfaceX
    {
        void AddInterfaceX(string interfaceX, object o);
    }
}
