/*
 * A handler that gets one int value and returns nothing.
 */
namespace Fenreria.Interfaces.Events
{
    public delegate void Void_Int(int value);
}
