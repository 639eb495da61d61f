namespace Fenreria.Interfaces.Events
{
    /// <summary>
    /// A change handler that gets a flag and a text (e.g. an ISO flag and its reference).
    /// </summary>
    public delegate void Void_BoolString(bool flag, string text);
}
