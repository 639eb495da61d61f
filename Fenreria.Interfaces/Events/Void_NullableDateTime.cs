/*
 * A handler that gets a DateTime that may be null, returning nothing.
 */
using System;

namespace Fenreria.Interfaces.Events
{
    public delegate void Void_NullableDateTime(DateTime? value);
}
