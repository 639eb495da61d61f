using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// The units the user chose for power, for distances along the beam and for beam widths.
    /// Each Observe method gives the current units at once and then every change.
    /// </summary>
    public class TranslationSettings
    {
        private readonly BehaviorSubject<PowerUnits> _powerUnits = new BehaviorSubject<PowerUnits>(PowerUnits.Watts);
        private readonly BehaviorSubject<LengthUnits> _distanceUnits = new BehaviorSubject<LengthUnits>(LengthUnits.Millimeters);
        private readonly BehaviorSubject<LengthUnits> _beamWidthUnits = new BehaviorSubject<LengthUnits>(LengthUnits.Micrometers);

        public PowerUnits PowerUnits
        {
            get => _powerUnits.Value;
            set => _powerUnits.OnNext(value);
        }

        public LengthUnits DistanceUnits
        {
            get => _distanceUnits.Value;
            set => _distanceUnits.OnNext(value);
        }

        public LengthUnits BeamWidthUnits
        {
            get => _beamWidthUnits.Value;
            set => _beamWidthUnits.OnNext(value);
        }

        public IObservable<PowerUnits> ObservePowerUnits() => _powerUnits.DistinctUntilChanged();

        public IObservable<LengthUnits> ObserveDistanceUnits() => _distanceUnits.DistinctUntilChanged();

        public IObservable<LengthUnits> ObserveBeamWidthUnits() => _beamWidthUnits.DistinctUntilChanged();
    }
}
