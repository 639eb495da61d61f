/*
 * A handler that gets one bool value and returns nothing.
 */
namespace Fenreria.Interfaces.Events
{
    public delegate void Void_Bool(bool value);
}
