/*
 * Declares the beam-width basis setting: it can be read or set, checked for whether it can be
 * configured now, and offered as a list of BeamWidthBasisType values.
 */
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.TreePattern.Interfaces;
using System.Collections.Generic;

namespace BeamPeek.Interfaces.BeamPeek {
    public interface IBeamwidthBasisConfig : ISupportServerChange {
        BeamWidthBasisType BeamwidthBasis { get; set; }
        bool ConfigurationIsAvailable { get; }
        IReadOnlyList<BeamWidthBasisType> AvailableBeamWidthBasis { get; }
    }
}
