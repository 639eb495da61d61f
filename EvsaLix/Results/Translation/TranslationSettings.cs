using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvsaLix.Configuration;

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

        /// <summary>
        /// The three units, each under its property's name.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            return new PersistentStateDictionary
            {
                { nameof(PowerUnits), PowerUnits },
                { nameof(DistanceUnits), DistanceUnits },
                { nameof(BeamWidthUnits), BeamWidthUnits },
            };
        }

        /// <summary>
        /// Takes the units the state holds; a unit it lacks stays as it is.
        /// </summary>
        public void SetState(IPersistentStateDictionary state)
        {
            if (state.TryGetValue(nameof(PowerUnits), out PowerUnits powerUnits))
                PowerUnits = powerUnits;
            if (state.TryGetValue(nameof(DistanceUnits), out LengthUnits distanceUnits))
                DistanceUnits = distanceUnits;
            if (state.TryGetValue(nameof(BeamWidthUnits), out LengthUnits beamWidthUnits))
                BeamWidthUnits = beamWidthUnits;
        }
    }
}
