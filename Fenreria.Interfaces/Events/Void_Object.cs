namespace Fenreria.Interfaces.Events
{
    /// <summary>
    /// A change handler that gets the object that changed.
    /// </summary>
    public delegate void Void_Object(object sender);
}
