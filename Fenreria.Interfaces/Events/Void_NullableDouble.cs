/*
 * A handler that gets a double that may be null, returning nothing.
 */
namespace Fenreria.Interfaces.Events
{
    public delegate void Void_NullableDouble(double? value);
}
