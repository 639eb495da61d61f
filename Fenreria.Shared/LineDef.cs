/*
 * An immutable line from Start to End. LineCollection uses it for row runs and for columns, with
 * both ends inclusive.
 */
using System.Windows;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared
{
    public class LineDef : ILineDef
    {
        public LineDef(Point start, Point end)
        {
            Start = start;
            End = end;
        }

        public Point Start { get; }

        public Point End { get; }
    }
}
