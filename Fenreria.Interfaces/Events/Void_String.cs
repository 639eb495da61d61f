/*
 * A handler that gets one string value and returns nothing.
 */
namespace Fenreria.Interfaces.Events
{
    public delegate void Void_String(string value);
}
