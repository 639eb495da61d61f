/*
 * Abstract view model for one plotted profile, fed by an IProfileDisplayAdapter that it takes
 * ownership of and disposes with itself. Each profile change from the adapter goes through
 * SetProfile, which recomputes the position and intensity bounds and then signals ValuesChanged.
 * Overlay lines live in a SourceCache keyed by name and are mirrored into FixedLines on the UI
 * scheduler for binding. Subscribe and Unsubscribe share a semaphore and an IsSubscribed flag, and
 * call the derived hooks and the adapter's Enable/Disable in mirrored order.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using EvsaLix.UI.Adapters;
using EvsaLix.Extensions;
using EvsaLix.UI.ViewModels;
using DynamicData;
using ReactiveUI;

namespace EvsaLix.UI.ProfileDisplay
{
    public abstract class ProfileSeries : ViewModelBase
    {
        /// <summary>
        /// Count of 1 lets only one Subscribe or Unsubscribe run at a time, so the IsSubscribed
        /// check and the calls after it cannot interleave.
        /// </summary>
        private readonly SemaphoreSlim _subscribeLock = new SemaphoreSlim(1, 1);
        private readonly ObservableAsPropertyHelper<string> _locationAsString;
        private readonly IProfileDisplayAdapter _profileDisplayAdapter;
        private readonly ISubject<Unit> _valuesChangedSubject;
        private Color _color;
        private string _displayName;
        private double? _maxIntensity;
        private double? _maxPosition;
        private double? _minIntensity;
        private double? _minPosition;

        protected ProfileSeries(string name, string displayName, IProfileDisplayAdapter profileDisplayAdapter)
        {
            _profileDisplayAdapter = profileDisplayAdapter ?? throw new ArgumentNullException(nameof(profileDisplayAdapter));
            SeriesName = name;
            DisplayName = displayName;
            PositionFormat = "0.00";
            // Must exist before the SetProfile call below, because SetProfile emits on it.
            _valuesChangedSubject = new Subject<Unit>().DisposeWith(this);

            // Keyed by Name, so adding a line whose name is already present replaces the cached
            // entry instead of adding a second one.
            FixedLinesCache = new SourceCache<ProfileSeriesFixedLine, string>(x => x.Name).DisposeWith(this);

            // Cache changes are applied to the bound collection on the UI scheduler, so WPF
            // bindings on FixedLines are updated on the UI thread.
            FixedLinesCache.Connect()
               .ObserveOnUIScheduler()
               .Bind(out var fixedLines)
               .Subscribe()
               .DisposeWith(this);

            FixedLines = fixedLines;

            profileDisplayAdapter.ProfileChange
               .Subscribe(_ => SetProfile(profileDisplayAdapter.GetProfile()));

            // Fills the bounds from the current profile at once instead of waiting for the first
            // ProfileChange.
            SetProfile(profileDisplayAdapter.GetProfile());

            // StartWith seeds each source with its current value, so CombineLatest produces a
            // string straight away; position 12.3, units shown as mm and format "0.00" give "12.30
            // mm", with the decimal separator of the current culture.
            var translatedLocationObservable = profileDisplayAdapter.TranslatedLocationChange
               .StartWith(profileDisplayAdapter.TranslatedLocation);

            var locationUnitsObservable = profileDisplayAdapter.LocationUnitsChange
               .StartWith(profileDisplayAdapter.LocationUnits);

            var positionFormatObservable = this.WhenAnyValue(x => x.PositionFormat);
            _locationAsString = translatedLocationObservable
               .CombineLatest(locationUnitsObservable, positionFormatObservable,
                              (position, units, format) => $"{position.ToString(format, CultureInfo.CurrentCulture)} {units}")
               .ToProperty(this, x => x.LocationAsString)
               .DisposeWith(this);

            // The series owns the adapter from here on and disposes it together with itself.
            profileDisplayAdapter.DisposeWith(this);

            // Disposed with the series, which is why Unsubscribe checks IsDisposed before waiting
            // on it.
            _subscribeLock.DisposeWith(this);
        }

        protected SourceCache<ProfileSeriesFixedLine, string> FixedLinesCache { get; }

        public string PositionFormat { get; set; }

        public string SeriesName { get; }

        public string LocationAsString => _locationAsString.Value;

        public Color Color
        {
            get => _color;
            set => this.UpdateProperty(ref _color, value);
        }

        public string DisplayName
        {
            get => _displayName;
            set => this.UpdateProperty(ref _displayName, value);
        }

        public double? MinPosition
        {
            get => _minPosition;
            private set => this.UpdateProperty(ref _minPosition, value);
        }

        public double? MaxPosition
        {
            get => _maxPosition;
            private set => this.UpdateProperty(ref _maxPosition, value);
        }

        public double? MinIntensity
        {
            get => _minIntensity;
            private set => this.UpdateProperty(ref _minIntensity, value);
        }

        public double? MaxIntensity
        {
            get => _maxIntensity;
            private set => this.UpdateProperty(ref _maxIntensity, value);
        }

        public abstract string BeamWidthAsString { get; }

        public ReadOnlySpan<ProfileValue> GetValues()
        {
            return _profileDisplayAdapter.GetProfile();
        }

        public ReadOnlyObservableCollection<ProfileSeriesFixedLine> FixedLines { get; }

        /// <summary>
        /// After disposal an empty sequence is returned, so late subscribers complete at once and
        /// never touch the disposed subject.
        /// </summary>
        public IObservable<Unit> ValuesChanged
        {
            get
            {
                if (!IsDisposed)
                {
                    return _valuesChangedSubject;
                }

                return Observable.Empty<Unit>();
            }
        }

        public bool IsSubscribed { get; private set; }

        /// <summary>
        /// AddSubscriptions runs before the adapter is enabled. IsSubscribed is set in the finally
        /// block, so it becomes true even if either call throws, and a later Subscribe then returns
        /// early.
        /// </summary>
        public async Task Subscribe()
        {
            using var _ = await _subscribeLock.WaitAsyncAsDisposable().ConfigureAwait(false);
            if (IsSubscribed)
            {
                return;
            }

            try
            {
                await AddSubscriptions().ConfigureAwait(false);
                await _profileDisplayAdapter.Enable().ConfigureAwait(false);
            }
            finally
            {
                IsSubscribed = true;
            }
        }

        /// <summary>
        /// Does the steps of Subscribe in reverse: the adapter is disabled first, then the derived
        /// subscriptions are removed. IsSubscribed becomes false even when one of them throws.
        /// </summary>
        public async Task Unsubscribe()
        {
            if (IsDisposed)
            {
                return;
            }
            using var _ = await _subscribeLock.WaitAsyncAsDisposable().ConfigureAwait(false);
            if (!IsSubscribed)
            {
                return;
            }

            try
            {
                await _profileDisplayAdapter.Disable().ConfigureAwait(false);
                await RemoveSubscriptions().ConfigureAwait(false);
            }
            finally
            {
                IsSubscribed = false;
            }
        }

        protected void AddFixedLine(ProfileSeriesFixedLine line)
        {
            FixedLinesCache.AddOrUpdate(line);
        }

        /// <summary>
        /// Hook for derived classes; runs under the subscribe lock before the adapter is enabled.
        /// </summary>
        protected virtual Task AddSubscriptions() => Task.CompletedTask;

        protected void HideFixedLine(string name)
        {
            UpdateFixedLine(name, line => { line.IsVisible = false; });
        }

        protected void RemoveOverlayByName(string name)
        {
            FixedLinesCache.RemoveKey(name);
        }

        /// <summary>
        /// Hook for derived classes; runs under the subscribe lock after the adapter is disabled.
        /// </summary>
        protected virtual Task RemoveSubscriptions() => Task.CompletedTask;

        protected void ShowFixedLine(string name)
        {
            UpdateFixedLine(name, line => { line.IsVisible = true; });
        }

        /// <summary>
        /// Show and hide go through here. They change IsVisible on the cached line object itself,
        /// so observers see that line's PropertyChanged event, not a cache change.
        /// </summary>
        protected void UpdateFixedLine(string name, Action<ProfileSeriesFixedLine> updateAction)
        {
            var lookup = FixedLinesCache.Lookup(name);

            lookup.Match(updateAction);
        }

        /// <summary>
        /// One pass over the samples tracks all four extremes. An empty profile clears them to null
        /// and returns without emitting ValuesChanged. Positions 1, 3, 2 with intensities 5, 0, 7
        /// give positions 1..3 and intensities 0..7.
        /// </summary>
        private void SetProfile(ReadOnlySpan<ProfileValue> profile)
        {
            if (profile == null || profile.IsEmpty)
            {
                MinIntensity = null;
                MaxIntensity = null;
                MinPosition = null;
                MaxPosition = null;
                return;
            }

            double? minPosition = null;
            double? maxPosition = null;
            double? minIntensity = null;
            double? maxIntensity = null;

            foreach (var sample in profile)
            {
                var position = sample.Position;
                var intensity = sample.Intensity;

                // The first sample seeds each null extreme, and later samples only replace it when
                // they go further out.
                if (minPosition is null)
                {
                    minPosition = position;
                }
                else if (position < minPosition)
                {
                    minPosition = position;
                }

                if (maxPosition is null)
                {
                    maxPosition = position;
                }
                else if (position > maxPosition)
                {
                    maxPosition = position;
                }

                if (minIntensity is null)
                {
                    minIntensity = intensity;
                }
                else if (intensity < minIntensity)
                {
                    minIntensity = intensity;
                }

                if (maxIntensity is null)
                {
                    maxIntensity = intensity;
                }
                else if (intensity > maxIntensity)
                {
                    maxIntensity = intensity;
                }
            }

            // Properties are set before the emission, so ValuesChanged subscribers read the new
            // bounds.
            MinIntensity = minIntensity;
            MaxIntensity = maxIntensity;
            MinPosition = minPosition;
            MaxPosition = maxPosition;
            _valuesChangedSubject.OnNext(Unit.Default);
        }
    }
}
