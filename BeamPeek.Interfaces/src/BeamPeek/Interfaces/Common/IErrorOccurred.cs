/*
 * Callback raised when an error occurs; ErrorRouter turns it into an event.
 */
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.Common
{
    public interface IErrorOccurred : IServerChange, IUniqueKey {
        void ErrorOccurred(object sender);
    }
}
