using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers.Result_Engine
{
    /// <summary>
    /// Turns the on-axis indicator's change calls into an event.
    /// </summary>
    public class AxisChangeRouter : MarshalByRefObject, IAxisChange
    {
        public event Void_Bool AxisChange;

        void IAxisChange.AxisChange(bool onAxis) => AxisChange?.Invoke(onAxis);
    }
}
