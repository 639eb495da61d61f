using System;
using System.Collections.Generic;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each list of meters an enumerator finds as an event.
    /// </summary>
    public class PowerMeterEnumeratorChangeRouter : SingletonRefObject, IPowerMeterEnumeratorChange
    {
        public event Action<IList<IPMInfo>> PowerMetersEnumerated;

        void IPowerMeterEnumeratorChange.PowerMetersEnumerated(IList<IPMInfo> powerMeters) => PowerMetersEnumerated?.Invoke(powerMeters);
    }
}
