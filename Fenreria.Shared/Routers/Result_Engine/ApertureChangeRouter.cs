using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers.Result_Engine
{
    /// <summary>
    /// Turns an aperture's change calls into events; the aperture is the sender.
    /// </summary>
    public class ApertureChangeRouter : MarshalByRefObject, IApertureChange
    {
        public event Void_Object DimensionsChange;

        public event Void_Object ShapeChange;

        void IApertureChange.DimensionsChange(object sender) => DimensionsChange?.Invoke(sender);

        void IApertureChange.ShapeChange(object sender) => ShapeChange?.Invoke(sender);
    }
}
