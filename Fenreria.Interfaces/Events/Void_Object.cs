namespace Fenreria.Interfaces.Events
{
    /// <summary>
    /// The shape of a router event: the service that changed.
    /// </summary>
    public delegate void Void_Object(object sender);
}
