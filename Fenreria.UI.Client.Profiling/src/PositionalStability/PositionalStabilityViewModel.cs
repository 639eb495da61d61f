/*
 * Shows positional stability data from an adapter as a two-dimensional beam display, draws the
 * adapter's automatic aperture as a green rectangle overlay and derives a square viewing area
 * around it. The adapter pushes apertures through AutoApertureChanged, and they are cached. The
 * cached aperture is applied when FinishProcessing runs after a frame is processed. The reset,
 * load and save commands change or persist the adapter's data; loading and saving go through a
 * file prompt whose callbacks open streams on the persister's file system. After a reset or a
 * successful load, the current frame is streamed again so the display picks up the changed data.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.UI;
using EvsaLix.UI.Adapters;
using EvsaLix.UI.BeamDisplay;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using SimpleInjector;

namespace Fenreria.UI.Client.PositionalStability
{
    public class PositionalStabilityViewModel<T> : TwoDimensionalBeamDisplayViewModel<T>
        where T : IPositionalStabilityAdapter
    {
        /// <summary>
        /// AddOverlay, UpdateApertureOverlay, ShowOverlay and HideOverlay all address the single
        /// overlay created in the constructor through this identifier.
        /// </summary>
        private static readonly BeamDisplayOverlayIdentifier AutoApertureOverlayName =
            "AutoApertureOverlay";

        private readonly IPositionalStabilityAdapter _adapter;

        private readonly IPersisterSelector _persisterSelector;

        /// <summary>
        /// Holds the latest aperture from the adapter and is null until the first push. While it is
        /// null, FinishProcessing hides the overlay.
        /// </summary>
        private BeamDisplayApertureOverlay _lastAperture;

        private FileViewModel? _loadedFile;

        private PositionalIntensity _positionalIntensityAtMousePosition;

        private Rect? _viewingArea;

        public PositionalStabilityViewModel(
            T positionalStabilityAdapter,
            IBeamDisplaySettings beamDisplaySettings,
            IPersisterSelector persisterSelector)
            : base(positionalStabilityAdapter, beamDisplaySettings)
        {
            Name = "PositionalStability";
            _adapter = positionalStabilityAdapter;
            _persisterSelector = persisterSelector ?? throw new ArgumentNullException(nameof(persisterSelector));
            SaveCommand = ReactiveCommand.CreateFromTask(
                async (_) => await Save());
            LoadCommand = ReactiveCommand.CreateFromTask(
                async (_) => await Load());
            ResetCommand = ReactiveCommand.CreateFromTask(
                async (_) => await ResetAsync());

            // The overlay starts at the origin with zero size. It only takes a real position and
            // size when FinishProcessing moves and resizes it to a cached aperture.
            var aperture = new BeamDisplayApertureOverlay(
                AutoApertureOverlayName,
                BeamDisplayApertureOverlayType.Rectangle,
                new Point(0, 0),
                0,
                0)
            {
                StrokeColor = System.Windows.Media.Colors.LawnGreen
            };

            AddOverlay(aperture);

            // The subscription is disposed together with this view model, which ends the caching
            // of new apertures.
            positionalStabilityAdapter.AutoApertureChanged.Subscribe((a) => _lastAperture = a)
                .DisposeWith(this);

            this.WhenAnyValue(x => x.ZoomLevel)
                .Subscribe((zoom) =>
                {
                    // The overlay stroke is recomputed on every ZoomLevel change, so the outline
                    // follows the zoom.
                    var scaledStroke = GetScaledStroke(3, 6);
                    UpdateOverlayStroke(scaledStroke);
                });
            // GetBeamDisplayParameters returns empty parameters while minimized. When the view is
            // restored, the current frame is streamed again so the display is not left stale.
            this.WhenAnyValue(x => x.IsMinimized).Where((minimized) => minimized is false)
                .ObserveOnTaskScheduler()
                .Subscribe((minimized) =>
                {
                    ReStreamCurrentFrame();
                });
        }

        public FileViewModel? LoadedFile
        {
            get => _loadedFile;
            private set => UpdateProperty(ref _loadedFile, value);
        }

        public PositionalIntensity PositionalIntensityAtMousePosition
        {
            get => _positionalIntensityAtMousePosition;
            private set => UpdateProperty(ref _positionalIntensityAtMousePosition, value);
        }

        public Rect? ViewingArea
        {
            get => _viewingArea;
            private set => UpdateProperty(ref _viewingArea, value);
        }

        public ReactiveCommand<Unit, Unit> ResetCommand { get; }

        public ReactiveCommand<Unit, Unit> LoadCommand { get; }

        public ReactiveCommand<Unit, Unit> SaveCommand { get; }

        public override string Name { get; }

        /// <summary>
        /// This hook runs for derived classes only after the adapter has loaded the stream without
        /// throwing.
        /// </summary>
        protected virtual void AfterLoading()
        {
        }

        /// <summary>
        /// This hook runs for derived classes before LoadedFile is set and before the file is
        /// opened.
        /// </summary>
        protected virtual void BeforeLoading()
        {
        }

        protected override IReadOnlyList<OptionDescriptor<ColorPaletteType>> BuildPaletteOptions()
        {
            return new List<OptionDescriptor<ColorPaletteType>>
            {
                new OptionDescriptor<ColorPaletteType>(
                    ColorPaletteType.PositionalStabilityRainbow,
                    SPResource.OSIRainbow)
            };
        }

        protected override void FinishProcessing(bool hasFrame)
        {
            if (_lastAperture is not null && hasFrame)
            {
                var aperture = _lastAperture;
                // The viewing area is a square on the aperture's larger side, rounded up and
                // padded by 20 percent. For example, width 10.3 and height 4 give ceil 11, times
                // 1.2 gives 13.2. With the centre at (50, 50), the top-left corner is (43.4,
                // 43.4).
                var maxSize = Math.Ceiling(
                    aperture!.Width > aperture.Height
                        ? aperture.Width
                        : aperture.Height);
                const double paddingPercentage = 1.2;
                maxSize *= paddingPercentage;

                var area = new Rect(
                    new Point(
                        Math.Round(aperture.Center.X - (maxSize / 2), 2),
                        Math.Round(aperture.Center.Y - (maxSize / 2), 2)),
                    new Size(
                        maxSize,
                        maxSize));

                ViewingArea = area;
                UpdateApertureOverlay(
                    AutoApertureOverlayName,
                    (o) => o.MoveAndResize(
                        aperture.Center,
                        Math.Max(aperture.Width, 0.5),
                        Math.Max(aperture.Height, 0.5),
                        aperture.Rotation));
                ShowOverlay(AutoApertureOverlayName);
            }
            else
            {
                // With no cached aperture or no frame, the overlay is hidden and ViewingArea is
                // cleared.
                HideOverlay(AutoApertureOverlayName);
                ViewingArea = null;
            }

            // The base is called only after the overlay and ViewingArea have been updated for this
            // frame.
            base.FinishProcessing(hasFrame);
        }

        protected override BeamDisplayParameters GetBeamDisplayParameters(FrameDisplay frame)
        {
            if (IsMinimized)
            {
                return BeamDisplayParameters.Empty;
            }

            var parameters = base.GetBeamDisplayParameters(frame);
            // The colour range is fixed from 0 to the adapter's Peak, replacing whatever range the
            // base set.
            parameters.MaxValue = _adapter.Peak;
            parameters.MinValue = 0;
            return parameters;
        }

        protected override void ProcessMousePosition(Point? point)
        {
            // A null point is passed straight to the adapter, which decides the intensity when the
            // mouse is outside the display.
            PositionalIntensityAtMousePosition = _adapter.GetIntensityAtPosition(point);
        }

        /// <summary>
        /// Clears the adapter's data, streams the current frame again so the display empties, and
        /// forgets the loaded file.
        /// </summary>
        protected void Reset()
        {
            _adapter.Reset();
            ReStreamCurrentFrame();
            LoadedFile = null;
        }

        private async Task Load()
        {
            // Load and Save use the same setting path for their file browser settings.
            await UserInputProvider.PromptToOpenFileAsync(
                GotSelectedOpenFile,
                new CsvFileBrowserConfigurer(),
                new FileBrowserSettings(
                    _persisterSelector.AppSettings,
                    _persisterSelector.FileSystem,
                    EvsaLix.Configuration.SettingPath.Create(
                        new[] { "positionalStability", "browse" })));
        }

        private async Task ResetAsync()
        {
            // Reset runs on a thread-pool thread through Task.Run rather than on the thread that
            // invoked the command.
            await Task.Run(Reset);
        }

        private async Task Save()
        {
            await UserInputProvider.PromptToSaveFileAsync(
                GotSelectedSaveFile,
                new CsvFileBrowserConfigurer(),
                new PromptToOverwriteConfigurer(),
                new FileBrowserSettings(
                    _persisterSelector.AppSettings,
                    _persisterSelector.FileSystem,
                    EvsaLix.Configuration.SettingPath.Create(
                        new[] { "positionalStability", "browse" })));
        }

        private void ClearLoadedFile()
        {
            LoadedFile = null;
        }
        #region Load and Save
        /// <summary>
        /// LoadedFile is set before the file is opened, so each catch clears it again when loading
        /// fails.
        /// </summary>
        private async Task GotSelectedOpenFile(string file)
        {
            try
            {
                BeforeLoading();
                LoadedFile = new FileViewModel(file);
                // The read-only open with FileShare.Read lets other readers share the file. The
                // stream is disposed before AfterLoading runs.
                using (var stream = _persisterSelector.FileSystem
                    .File.Open(
                        file,
                        System.IO.FileMode.Open,
                        System.IO.FileAccess.Read,
                        System.IO.FileShare.Read))
                {
                    _adapter.Load(stream);
                }

                AfterLoading();

                ReStreamCurrentFrame();
            }
            catch (System.IO.IOException ie)
            {
                Logger?.Error(ie, "Failed to load positional stability");
                await UserInputProvider.ShowFriendlyIOErrorMessage(
                    SPResource.PositionalStabilityDataLoadFailureErrorMessage,
                    ie).ConfigureAwait(false);
                ClearLoadedFile();
            }
            catch (System.InvalidOperationException ioe)
            {
                Logger?.Error(ioe, "Failed to load positional stability");
                await UserInputProvider.MainDialogHost.MessageBox.ShowAsync(
                        SPResource.PositionalStabilityInvalidFormatErrorMessage,
                        string.Empty, MessageBoxChoices.OK,
                        MessageBoxIcon.Error)
                    .ConfigureAwait(false);
                ClearLoadedFile();
            }
            catch (Exception e)
            {
                Logger?.Error(e, "Failed to load positional stability");
                // Unlike the other handlers, this branch shows its message box synchronously.
                UserInputProvider.MainDialogHost.MessageBox.Show(
                    SPResource.PositionalStabilityGenericLoadErrorMessage,
                    string.Empty, MessageBoxChoices.OK,
                    MessageBoxIcon.Error);
                ClearLoadedFile();
            }
        }

        /// <summary>
        /// This is async void because it is handed to the save prompt as a callback. Every
        /// exception is caught inside, so none escapes to the caller.
        /// </summary>
        private async void GotSelectedSaveFile(string file)
        {
            try
            {
                // FileMode.Create truncates an existing file, and the overwrite question is
                // configured by the prompt in Save. A failed save leaves LoadedFile unchanged.
                using var stream = _persisterSelector.FileSystem
                    .File.Open(
                        file,
                        System.IO.FileMode.Create,
                        System.IO.FileAccess.Write,
                        System.IO.FileShare.Read);
                _adapter.Save(stream);
            }
            catch (System.IO.IOException ie)
            {
                Logger?.Error(ie, "Failed to save positional stability");
                await UserInputProvider.ShowFriendlyIOErrorMessage(
                    SPResource.PositionalStabilityDataSaveErrorMessage,
                    ie).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger?.Error(e, "Failed to save positional stability");
                await UserInputProvider.MainDialogHost.MessageBox.ShowAsync(
                    SPResource.PositionalStabilityGenericSaveErrorMessage,
                    string.Empty, MessageBoxChoices.OK,
                    MessageBoxIcon.Error).ConfigureAwait(false);
            }
        }
        #endregion
    }
}
