/*
 * Keeps the strip chart's list of series and feeds each one from result listeners. A shared
 * full-aperture timestamp listener keeps _timeStamp current, and every value a series listener
 * reports is appended stamped with that latest timestamp. AddSeries and RemoveSeries change the
 * list inside UserInterfaceTask.Invoke, then hook or unhook listeners outside it. The first series
 * added enables the timestamp listener and supplies Units. Removing a series when the list is left
 * empty disables that listener. Commands clear all series or export them through
 * IChartDataBuilder, and export is enabled only while the list is non-empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.Results.Apertures;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Results;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;

using DynamicData.Binding;

using Humanizer;

using ReactiveUI;

namespace EvsaLix.UI.Charts
{
    public class StripChartViewModel : ViewModelBase
    {
        private readonly IChartDataBuilder _chartDataBuilder;
        private readonly IPersisterSelector _persisterSelector;
        private readonly IResultDisplayProvider _resultProvider;
        private readonly ObservableCollectionExtended<StripChartSeries> _seriesList;
        /// <summary>
        /// Shared timestamp source: enabled when the first series is hooked, disabled when the list
        /// empties, and disposed with this view model.
        /// </summary>
        private readonly ITranslatedResultListener _timeStampListener;

        private bool _autoAdjustRange;
        /// <summary>
        /// Latest timestamp seen, or local now when the listener reports none; every value
        /// subscription reads it when a value arrives.
        /// </summary>
        private DateTime _timeStamp;
        private string _units;

        public StripChartViewModel(
            IResultDisplayProvider resultProvider,
            IPersisterSelector persisterSelector,
            IChartDataBuilder chartDataBuilder
        )
        {
            _resultProvider = resultProvider;
            _seriesList = new ObservableCollectionExtended<StripChartSeries>();
            _timeStampListener = resultProvider.GetTranslatedListener(
                ResultNames.Timestamp.ForAperture(ApertureName.Full), false
            );

            // StartWith seeds the current value, so _timeStamp is set before any change arrives; a
            // null value maps to DateTime.Now.
            _timeStampListener.DateTimeValueChange.StartWith(_timeStampListener.DateTimeValue)
                              .Select(dt => dt ?? DateTime.Now)
                              .Subscribe(dt => _timeStamp = dt)
                              .DisposeWith(this);

            // Force remove of all series when the VM gets disposed
            Disposable.Create(_seriesList, list =>
                    {
                        // The identifiers are copied with ToList first because RemoveSeries
                        // removes from the same list being enumerated.
                        foreach (ChartIdentifier id in list.Select(s => new ChartIdentifier(s.Identifier, s.ChartHost)).ToList())
                        {
                            RemoveSeries(id);
                        }
                    }
                )
                      .DisposeWith(this);

            _persisterSelector = persisterSelector ?? throw new ArgumentNullException(nameof(persisterSelector));
            _chartDataBuilder = chartDataBuilder;

            // Reset runs on a thread-pool task; it only clears points and keeps every series
            // hooked.
            ResetChartCommand = ReactiveCommand.CreateFromTask(async token => await Task.Run(Reset, token).ConfigureAwait(false))
                                    .DisposeWith(this);

            // Count stream seeded with the current count and mapped to non-empty; it gates
            // ExportDataCommand on the UI scheduler.
            IObservable<bool> anySeries = _seriesList.ObserveCount().StartWith(_seriesList.Count).Select(c => c > 0);
            async Task Export()
            {
                await ExportData().ConfigureAwait(false);
            }

            ExportDataCommand =
                ReactiveCommand.CreateFromTask(Export, anySeries.ObserveOnUIScheduler());

            _timeStampListener.DisposeWith(this);

            AutoAdjustRange = true;
        }

        public IReadOnlyList<StripChartSeries> Series => _seriesList;

        public ReactiveCommand<Unit, Unit> ResetChartCommand { get; }

        public ReactiveCommand<Unit, Unit> ExportDataCommand { get; }

        public string Units
        {
            get => _units;
            private set => UpdateProperty(ref _units, value);
        }

        public bool AutoAdjustRange
        {
            get => _autoAdjustRange;
            set => UpdateProperty(ref _autoAdjustRange, value);
        }

        /// <summary>
        /// Nothing happens when there are no series. Otherwise the browse setting path is keyed by
        /// the first series' result name. The suggested file name is that series' dehumanized
        /// display name plus the resource prefix.
        /// </summary>
        private async Task ExportData()
        {
            if (!Series.Any())
            {
                return;
            }

            await UserInputProvider
                  .PromptToSaveFileAsync(
                      file => ExportData(file),
                      new CsvFileBrowserConfigurer(),
                      new PromptToOverwriteConfigurer(),
                      new TimeStampPrefixFileBrowserSettings(
                          _persisterSelector.AppSettings,
                          _persisterSelector.FileSystem,
                          SettingPath.Create("chart", Series[0].Identifier.ResultIdentifier.Name, "browse"),
                          $"{Series[0].DisplayName.Dehumanize()}{SPResource.ChartDataFilePrefix}"
                      )
                  )
                  .ConfigureAwait(false);
        }

        /// <summary>
        /// Runs as async void, so all failures are handled here: each is logged, and an IOException
        /// gets the friendly IO message while anything else gets a generic error box.
        /// FileMode.Create truncates an existing file, and FileShare.Read allows others to read it
        /// while WriteData runs.
        /// </summary>
        private async void ExportData(string file)
        {
            try
            {
                await UserInputProvider
                      .ShowIndeterminateProgressAsync(
                          SPResource.ExportingData + "...",
                          () =>
                          {
                              using (FileStream stream = _persisterSelector.FileSystem.File.Open(
                                         file, FileMode.Create, FileAccess.Write, FileShare.Read))
                              {
                                  _chartDataBuilder.WriteData(stream, Series, Units);
                                  return Task.CompletedTask;
                              }
                          }
                      )
                      .ConfigureAwait(false);
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to save strip chart data");
                await UserInputProvider.ShowFriendlyIOErrorMessage(SPResource.ChartDataExportFailureMessage, ex)
                                       .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to save strip chart data");
                await UserInputProvider.MainDialogHost.MessageBox
                                       .ShowAsync(
                                           SPResource.ChartDataExportFailureMessage,
                                           string.Empty,
                                           MessageBoxChoices.OK,
                                           MessageBoxIcon.Error
                                       )
                                       .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Duplicates are detected by result value identifier alone, while RemoveSeries also
        /// matches the host; a duplicate is ignored without error.
        /// </summary>
        public void AddSeries(ChartIdentifier identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            StripChartSeries series = new StripChartSeries(identifier) { Color = ChartColorGenerator.NextColor() };

            bool first = false;
            // The lookup, the add and the first flag are computed together on the UI side, so
            // first is true only for the call that took the list from zero to one.
            bool hookNewSeries = UserInterfaceTask.Invoke(() =>
                {
                    StripChartSeries existing =
                        _seriesList.FirstOrDefault(s => s.Identifier == identifier.ResultValueIdentifier);
                    if (existing != null)
                    {
                        return false;
                    }

                    _seriesList.Add(series);
                    first = _seriesList.Count == 1;
                    return true;
                }
            );

            // Listener hooking happens outside the UI invoke and only when the series was actually
            // added.
            if (hookNewSeries)
            {
                HookNewSeries(series, first);
            }
        }

        /// <summary>
        /// Matches both identifier and host; with no match nothing is removed or unhooked.
        /// </summary>
        public void RemoveSeries(ChartIdentifier identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            StripChartSeries series = null;
            UserInterfaceTask.Invoke(() =>
                {
                    series = _seriesList.FirstOrDefault(
                        s => s.Identifier == identifier.ResultValueIdentifier && s.ChartHost == identifier.Host
                    );
                    if (series != null)
                    {
                        _seriesList.Remove(series);
                    }
                }
            );

            if (series != null)
            {
                UnhookSeries(series);
            }
        }

        private void HookNewSeries(StripChartSeries series, bool first)
        {
            // Each series gets its own listener; the listener and its subscriptions are tied to
            // the series, so disposing the series in UnhookSeries tears them all down.
            ITranslatedResultListener listener = _resultProvider
                                                .GetTranslatedListener(series.Identifier, false);
            // Null values are skipped, and each value takes the latest _timestamp at arrival
            // rather than a timestamp carried with the value.
            listener.ValueChange
                    .Where(v => v.HasValue)
                    .Subscribe(v => AddValue(series, new StripSeriesValue(series.Identifier.ResultIdentifier.Name, _timeStamp, v.GetValueOrDefault())))
                    .DisposeWith(series);

            listener.DisplayNameChange.Subscribe(n => series.DisplayName = series.Identifier.GetDisplayableName(n))
                    .DisposeWith(series);

            listener.DisposeWith(series);

            // Only the series that made the list non-empty enables the shared timestamp listener,
            // and Units follows its listener alone.
            if (first)
            {
                if (!_timeStampListener.IsEnabled)
                {
                    _timeStampListener.Enable();
                }

                listener.UnitsChange.StartWith(listener.Units)
                        .Subscribe(units => Units = units)
                        .DisposeWith(series);
            }

            // Enabled last, after every subscription above is in place.
            listener.Enable();
        }

        /// <summary>
        /// Overridable hook for how a received value is stored; the default appends it to the
        /// series.
        /// </summary>
        protected virtual void AddValue(StripChartSeries series, StripSeriesValue value)
        {
            series.Append(value);
        }

        /// <summary>
        /// Disposes the series, and with it its listener and subscriptions; the timestamp listener
        /// is disabled once the list is empty.
        /// </summary>
        private void UnhookSeries(StripChartSeries series)
        {
            series.TryDispose();

            if (_seriesList.Count == 0)
            {
                _timeStampListener.Disable();
            }
        }

        /// <summary>
        /// Iterates a copy so the list can change meanwhile; series stay in the list and stay
        /// hooked, only their values are cleared.
        /// </summary>
        public void Reset()
        {
            foreach (StripChartSeries series in Series.ToList())
            {
                series.Clear();
            }
        }
    }
}
