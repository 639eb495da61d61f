using System;
using System.Windows;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers.Result_Engine
{
    /// <summary>
    /// Turns the crosshair's change calls into events; the crosshair is the tracking sender.
    /// </summary>
    public class CrosshairChangeRouter : MarshalByRefObject, ICrosshairChange
    {
        public event Void_Object CrosshairTrackingChange;
        public event Void_Point CrosshairPositionChange;

        void ICrosshairChange.CrosshairTrackingChange(object sender) => CrosshairTrackingChange?.Invoke(sender);
        void ICrosshairChange.CrosshairPositionChange(Point center) => CrosshairPositionChange?.Invoke(center);
    }
}
