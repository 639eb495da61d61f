/*
 * Links a WPF Shape to its beam display overlay, rescaled by an adjustment factor.
 */
using System;
using System.Windows.Shapes;

namespace EvsaLix.UI.BeamDisplay
{
    interface IBeamDisplayOverlayShapeHelper : IDisposable
    {
        Shape Shape { get; }
        BeamDisplayOverlay Overlay { get; }
        void UpdateAdjustmentFactor(double factor);
    }
}
