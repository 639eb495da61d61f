/*
 * Tracks the available power meters and the one selected. Streams report list changes, the start
 * and end of a selection, wavelength and range text, and channel selection. RefreshPowerMeters
 * requests the list again, and PowerMeterTrunk exposes a core logic trunk.
 */
using Fenreria.Interfaces.PowerMeter;
using System;
using System.Collections.Generic;

namespace Fenreria.UI.Client.Controllers
{
    public interface IPowerMeterController
    {
        IReadOnlyList<IPMInfo> AvailablePowerMeters { get; }

        IObservable<IReadOnlyList<IPMInfo>> AvailablePowerMetersChange { get; }

        IPMInfo CurrentPowerMeter { get; }

        IObservable<IPMInfo> PowerMeterSelected { get; }

        IObservable<IPMInfo> PowerMeterSelecting { get; }

        IObservable<string> WavelengthChanged { get; }

        IObservable<string> RangeChanged { get; }

        IChannelInfo CurrentChannel { get; }

        IObservable<IChannelInfo> ChannelSelected { get; }

        void RefreshPowerMeters();

        Fenreria.TreePattern.Interfaces.ICoreLogicTrunk PowerMeterTrunk { get; }
    }
}
