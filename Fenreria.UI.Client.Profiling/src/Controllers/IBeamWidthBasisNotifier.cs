/*
 * Exposes the current beam-width basis both as a value to read and as a stream of changes.
 */
using EvsaLix.Results;
using System;

namespace Fenreria.UI.Client.Controllers
{
    public interface IBeamWidthBasisNotifier
    {
        BeamWidthBasisType CurrentBasis { get; }
        IObservable<BeamWidthBasisType> CurrentBasisChange { get; }
    }
}
