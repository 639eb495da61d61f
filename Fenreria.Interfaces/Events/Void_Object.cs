namespace Fenreria.Interfaces.Events
{
    public delegate void Void_Object(object sender);
}
