/*
 * A handler that gets a WPF Point (double X, Y), returning nothing.
 */
using System.Windows;

namespace Fenreria.Interfaces.Events
{
    public delegate void Void_Point(Point point);
}
