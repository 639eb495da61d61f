namespace Fenreria.TreePattern.Interfaces
{
    /// <summary>
    /// Hands out interfaces by string key; an unknown key gives null.
    /// </summary>
    public interface ISupportGetInterfaceX
    {
        object GetInterfaceX(string interfaceX);
    }
}
