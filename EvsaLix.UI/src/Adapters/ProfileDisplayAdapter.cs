/*
 * Base for profile adapters that recompute a cursor location and a profile array whenever results
 * are ready or a unit setting changes. Enable and Disable are serialized by _enableLock and call
 * the subclass's Subscribe and Unsubscribe hooks; Enable also creates the event source once and
 * recomputes at once. Each recompute asks the subclass for the cursor point and angle, derives the
 * location, translates it when a distance translator exists, publishes both values, then builds
 * the profile and signals ProfileChange. The results-ready subscription recomputes whether or not
 * the adapter is enabled, while unit changes recompute only when it is.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI.BeamDisplay;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reactive.Linq;

namespace EvsaLix.UI.Adapters
{
    public abstract class ProfileDisplayAdapter : DisposableBase, IProfileDisplayAdapter
    {
        private readonly IDistanceTranslator _distanceTranslator;
        private readonly ISubject<double> _locationSubject;
        private readonly ISubject<Unit> _profileSubject;
        private readonly ISubject<double> _translatedLocationSubject;
        /// <summary>
        /// Null until the first Enable, so Begin and End are skipped before then.
        /// </summary>
        private DisplayAdapterEventSource _log;
        /// <summary>
        /// Replaced as a whole under _profileLock; before the first update it is null, which
        /// GetProfile turns into an empty span.
        /// </summary>
        private ProfileValue[] _profile;

        /// <summary>
        /// _enableLock serializes Enable and Disable; _profileLock serializes recomputes coming
        /// from different observables.
        /// </summary>
        private readonly SemaphoreSlim _enableLock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim _profileLock = new SemaphoreSlim(1, 1);

        public abstract string Name { get; }
        public bool IsEnabled { get; private set; }
        public IObservable<double> LocationChange => _locationSubject;
        public double Location { get; private set; }
        public double TranslatedLocation { get; private set; }
        public IObservable<double> TranslatedLocationChange => _translatedLocationSubject;
        public IObservable<Unit> ProcessingFinished { get; }
        public IObservable<Unit> ProfileChange => _profileSubject;
        public string PowerUnits { get; private set; }
        public IObservable<string> PowerUnitsChange { get; }
        public string LocationUnits { get; private set; }
        public IObservable<string> LocationUnitsChange { get; }
        public string BeamWidthUnits { get; private set; }
        public IObservable<string> BeamWidthUnitsChange { get; }

        /// <summary>
        /// Does nothing when already disabled; IsEnabled turns false only after Unsubscribe
        /// completes.
        /// </summary>
        public async Task Disable()
        {
            using var _ = await _enableLock.WaitAsyncAsDisposable().ConfigureAwait(false);

            if (!IsEnabled) return;
            await Unsubscribe().ConfigureAwait(false);
            IsEnabled = false;
        }

        public async Task Enable()
        {
            using var _ = await _enableLock.WaitAsyncAsDisposable().ConfigureAwait(false);
            // Does nothing when already enabled; the profile is recomputed immediately so a newly
            // enabled adapter shows current data.
            if (IsEnabled) return;
            await Subscribe().ConfigureAwait(false);
            IsEnabled = true;

            if (_log is null)
            {
                _log = DisplayEventSource.Log.NewDisplayAdapterEventSource($"{GetType().Name}-{Name}").DisposeWith(this);
            }

            InvalidateProfile();
        }

        public ReadOnlySpan<ProfileValue> GetProfile()
        {
            return _profile;
        }

        protected ProfileDisplayAdapter(ITranslationProvider translationProvider, IObservable<Unit> resultsReady)
        {
            _locationSubject = new Subject<double>().DisposeWith(this);
            _translatedLocationSubject = new Subject<double>().DisposeWith(this);
            _profileSubject = new Subject<Unit>().DisposeWith(this);
            // The as cast yields null when the translator is not an IDistanceTranslator, and
            // TranslateLocation then returns positions unchanged.
            _distanceTranslator = translationProvider.GetTranslator(ResultType.Distance) as IDistanceTranslator;

            ProcessingFinished = resultsReady;
            ProcessingFinished.Subscribe(_ => UpdateProfile()).DisposeWith(this);

            PowerUnitsChange = translationProvider.Settings.ObservePowerUnits()
                .Select(UnitHelper.GetPowerUnitString);

            // The first subscription on each units observable keeps the matching property current;
            // the second recomputes the profile only while enabled.
            PowerUnitsChange
                .Subscribe(u => PowerUnits = u)
                .DisposeWith(this);
            PowerUnitsChange
                .Where(_ => IsEnabled)
                .Subscribe(_ => UpdateProfile())
                .DisposeWith(this);

            LocationUnitsChange = translationProvider.Settings.ObserveDistanceUnits()
                .Select(UnitHelper.GetLengthUnitString);

            LocationUnitsChange
                .Subscribe(u => LocationUnits = u)
                .DisposeWith(this);
            LocationUnitsChange
                .Where(_ => IsEnabled)
                .Subscribe(_ => UpdateProfile())
                .DisposeWith(this);

            BeamWidthUnitsChange = translationProvider.Settings.ObserveBeamWidthUnits()
                .Select(UnitHelper.GetLengthUnitString);

            BeamWidthUnitsChange
                .Subscribe(u => BeamWidthUnits = u)
                .DisposeWith(this);
            BeamWidthUnitsChange
                .Where(_ => IsEnabled)
                .Subscribe(_ => UpdateProfile())
                .DisposeWith(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disable is started but not awaited, so disposal does not wait for Unsubscribe to
                // finish.
                Disable().Forget();
            }
            base.Dispose(disposing);
        }

        protected virtual Task Subscribe()
        {
            return Task.CompletedTask;
        }

        protected virtual Task Unsubscribe()
        {
            return Task.CompletedTask;
        }

        protected void InvalidateProfile()
        {
            UpdateProfile();
        }

        private double TranslateLocation(double position)
        {
            return _distanceTranslator?.Translate(position) ?? position;
        }

        private void UpdateProfile()
        {
            _log?.Begin();

            var (cursorLocation, angle) = GetCursorInfo();
            UpdateProfile(cursorLocation, angle);

            _log?.End();
        }

        /// <summary>
        /// The lock is taken synchronously; location and translated location are published before
        /// the profile is rebuilt and ProfileChange fires.
        /// </summary>
        private void UpdateProfile(Point cursorLocation, double angle)
        {
            using var _ = _profileLock.WaitAsDisposable();

            var location = GetCursorLocation(cursorLocation, angle);
            var translatedLocation = TranslateLocation(location);
            Location = location;
            TranslatedLocation = translatedLocation;
            _locationSubject.OnNext(location);
            _translatedLocationSubject.OnNext(translatedLocation);


            _profile = CreateProfile(cursorLocation, angle);
            _profileSubject.OnNext(Unit.Default);
        }

        protected abstract (Point cursor, double angle) GetCursorInfo();
        protected abstract double GetCursorLocation(Point cursorPoint, double angle);
        protected abstract ProfileValue[] CreateProfile(Point cursorPoint, double angle);

    }
}
