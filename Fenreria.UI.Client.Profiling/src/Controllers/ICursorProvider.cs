/*
 * Returns a cursor, with the partition name optional and null when left out.
 */
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.UI.Client.Controllers
{
    public interface ICursorProvider
    {
        ICursor GetCursor(string partitionName = null);
    }
}
