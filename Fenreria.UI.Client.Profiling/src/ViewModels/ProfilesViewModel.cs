/*
 * Keeps a live list of profile series for a profile display, along with the units, intensity
 * bounds and scaling mode the display reads. Series enter and leave through AddProfileSeries and
 * RemoveProfileSeries. A DynamicData SourceList binds them onto a read-only collection on the UI
 * scheduler and disposes each removed series. Unit strings follow the translation settings, and
 * the top intensity follows the intensity translator's state. When IsVisible changes, every series
 * in the list is subscribed as the view shows and unsubscribed as it hides.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI;
using EvsaLix.UI.ProfileDisplay;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using DynamicData;
using ReactiveUI;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.UI.Client.Results;

namespace Fenreria.UI.Client.ViewModels
{
    /// <summary>
    /// This ViewModel manages profile data from the camera.
    /// </summary>
    public class ProfilesViewModel : ViewModelBase, IVisibleAware
    {
        /// <summary>
        /// Fetched from the results provider under the Intensity translator key; it supplies
        /// IntensityUnits and the maximum possible intensity.
        /// </summary>
        private readonly ITranslateResults _intensityTranslator;

        private readonly ObservableAsPropertyHelper<string> _positionunits;

        private readonly ObservableAsPropertyHelper<string> _beamWidthUnits;

        private readonly SourceList<ProfileSeries> _profileSource;

        private readonly ReadOnlyObservableCollection<ProfileSeries> _allProfiles;

        private bool _autoAdjustRange;

        private bool _isVisible;

        private ProfileFitMode _fitMode;

        private double? _maxIntensityBound;

        private double _maxPossibleIntensity;

        private double? _minIntensityBound;

        private bool _scaleToData;

        /// <summary>
        /// ctor
        /// </summary>
        public ProfilesViewModel(TranslationSettings translationSettings, IResultsProvider resultsProvider)
        {
            // Owned and disposed with the view model; every change to the series goes through this
            // list.
            _profileSource = new SourceList<ProfileSeries>().DisposeWith(this);
            ProfilesSource = _profileSource.AsObservableList();

            // Removed series are disposed before the change is marshalled to the UI thread, and
            // Bind keeps _allProfiles in the same order as the source. The handler-less Subscribe
            // is what keeps the binding running.
            _profileSource.Connect()
                          .OnItemRemoved(s => s.TryDispose())
                          .ObserveOnUIScheduler()
                          .Bind(out _allProfiles)
                          .Subscribe()
                          .DisposeWith(this);

            _positionunits = translationSettings.ObserveBeamWidthUnits()
                                                .Select(UnitHelper.GetLengthUnitString)
                                                .ToProperty(this, x => x.PositionUnits)
                                                .DisposeWith(this);

            _beamWidthUnits = translationSettings.ObserveBeamWidthUnits()
                                                 .Select(UnitHelper.GetLengthUnitString)
                                                 .ToProperty(this, x => x.BeamWidthUnits)
                                                 .DisposeWith(this);

            // True only in ComputeFromData mode, so the toggle command is disabled in every other
            // fit mode.
            IObservable<bool> canScaleToData =
                this.WhenAnyValue(x => x.FitMode)
                     .Select(m => m == ProfileFitMode.ComputeFromData)
                     .ObserveOnUIScheduler();

            // Flips ScaleToData on a thread-pool task and returns the value assigned, not the
            // getter's later result. Example: in ComputeFromData with scaling off, ScaleToData
            // reads false, so true is stored and returned.
            ToggleScaleToDataCommand =
                ReactiveCommand.CreateFromTask<bool>(async _ =>
                                                     {
                                                         bool scaleToData =
                                                             await Task.Run(() => ScaleToData = !ScaleToData);
                                                         return scaleToData;
                                                     },
                                                     canScaleToData)
                               .DisposeWith(this);

            _intensityTranslator =
                resultsProvider.GetTranslator<ITranslateResults>(ResultTranslatorInterfaces.Intensity.ToString());

            // On each translator state change, the largest int is pushed through Translate and
            // cast to int. If the result comes back as int.MaxValue, 1 is used instead. Otherwise
            // the translated number becomes MaxPossibleIntensity; for example, a result of 4095.0
            // gives 4095.
            _intensityTranslator.ObserveStateChange()
                                .Select(_ => (int)_intensityTranslator.Translate(int.MaxValue))
                                .Select(intensity => intensity == int.MaxValue ? 1 : intensity)
                                .Subscribe(intensity => MaxPossibleIntensity = intensity)
                                .DisposeWith(this);

            // The series are subscribed while the view is shown.
            this.WhenAnyValue(x => x.IsVisible)
                .Skip(1)
                .Subscribe(async visible =>
                {
                    // Skip(1) drops the value that WhenAnyValue emits on subscribe, so only real
                    // visibility changes toggle the series. Because the handler is async,
                    // Subscribe does not wait for these awaits to finish.
                    if (visible)
                        await EnableProfiles();
                    else
                        await DisableProfiles();
                })
                .DisposeWith(this);
        }

        /// <summary>
        /// Read-only view of the source list for derived classes.
        /// </summary>
        protected IObservableList<ProfileSeries> ProfilesSource { get; }

        /// <summary>
        /// Toggle scale to data
        /// </summary>
        public ReactiveCommand<Unit, bool> ToggleScaleToDataCommand { get; }

        /// <summary>
        /// Mode of profile intensity scaling
        /// </summary>
        public ProfileFitMode FitMode
        {
            get => _fitMode;
            set
            {
                // The ScaleToData getter depends on FitMode, so its change is raised too. In any
                // mode other than ComputeFromData it reads false, while the stored flag is kept.
                UpdateProperty(ref _fitMode, value);
                NotifyOfPropertyChange(nameof(ScaleToData));
            }
        }

        /// <summary>
        /// Data display maximum intensity bound.
        /// </summary>
        public double? MaxIntensityBound
        {
            // Falls back to MaxPossibleIntensity when no bound is set, so the getter never returns
            // null even though the type is nullable.
            get => _maxIntensityBound ?? MaxPossibleIntensity;
            set => UpdateProperty(ref _maxIntensityBound, value);
        }

        /// <summary>
        /// Data display minimum intensity bound.
        /// </summary>
        public double? MinIntensityBound
        {
            get => _minIntensityBound;
            set => UpdateProperty(ref _minIntensityBound, value);
        }

        /// <summary>
        /// Maximum possible intensity
        /// </summary>
        public double MaxPossibleIntensity
        {
            get => _maxPossibleIntensity;
            private set
            {
                // MaxIntensityBound is announced as well, because its fallback value is this one.
                UpdateProperty(ref _maxPossibleIntensity, value);
                NotifyOfPropertyChange(nameof(MaxIntensityBound));
            }
        }

        /// <summary>
        /// Profile intensity units.
        /// </summary>
        public string IntensityUnits => _intensityTranslator.Units;

        public string PositionUnits => _positionunits.Value;

        public string BeamWidthUnits => _beamWidthUnits.Value;

        /// <summary>
        /// The profiles in the collection
        /// </summary>
        public IReadOnlyList<ProfileSeries> Profiles => _allProfiles;

        /// <summary>
        /// Scale to data?
        /// </summary>
        public bool ScaleToData
        {
            // True only when the fit mode is ComputeFromData and the stored flag is set; the
            // protected setter writes only the flag.
            get => FitMode == ProfileFitMode.ComputeFromData && _scaleToData;
            protected set => UpdateProperty(ref _scaleToData, value);
        }

        /// <summary>
        /// AutoAdjustRange
        /// </summary>
        public bool AutoAdjustRange
        {
            get => _autoAdjustRange;
            set => UpdateProperty(ref _autoAdjustRange, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => UpdateProperty(ref _isVisible, value);
        }

        /// <summary>
        /// Emits the current visibility on subscribe, then every change.
        /// </summary>
        public IObservable<bool> VisibleChange => this.WhenAnyValue(x => x.IsVisible);

        /// <summary>
        /// Nothing here subscribes the series; only EnableProfiles does that.
        /// </summary>
        public void AddProfileSeries(ProfileSeries profileSeries) => _profileSource.Add(profileSeries);

        /// <summary>
        /// Removal triggers the TryDispose wired in the constructor.
        /// </summary>
        public void RemoveProfileSeries(ProfileSeries profileSeries) => _profileSource.Remove(profileSeries);

        /// <summary>
        /// Subscribes the series one after another, awaiting each before the next;
        /// ConfigureAwait(false) lets the continuations run off the calling context.
        /// </summary>
        protected async Task EnableProfiles()
        {
            foreach (ProfileSeries series in _profileSource.Items)
                await series.Subscribe().ConfigureAwait(false);
        }

        /// <summary>
        /// Mirror of EnableProfiles, unsubscribing each series in turn.
        /// </summary>
        protected async Task DisableProfiles()
        {
            foreach (ProfileSeries series in _profileSource.Items)
                await series.Unsubscribe().ConfigureAwait(false);
        }
    }
}
