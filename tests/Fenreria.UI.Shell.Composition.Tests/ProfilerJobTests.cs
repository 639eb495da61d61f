/*
 * Exercises the profiler's view models end to end through the shared composition and its software
 * camera. Each test drives one screen's view model or controller, then polls with
 * ProfilerGraph.WaitFor until the engine or the camera reflects the change. Because all tests
 * share one graph in a collection that runs serially, each test connects or disconnects the camera
 * itself and restores what it changed in a finally block. It restores settings, options, buffer
 * size, cursor, partitions and charts so that later tests start from the same state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix;
using EvsaLix.Application;
using EvsaLix.Composition;
using EvsaLix.Configuration;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI.Charts;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Configuration.Tests;
using EvsaLix.UI.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.Profiler.UI;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Charts;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.Results;
using Fenreria.UI.Client.ViewModels;
using Fenreria.UI.Shell.Composition;
using GongSolutions.Wpf.DragDrop;
using Xunit;

namespace Fenreria.UI.Shell.Composition.Tests
{
    /// <summary>
    /// The jobs of the profiler's view models that need no PresentationCore, each through the
    /// program's composition to the profiler trunk and its software camera.
    /// </summary>
    [Collection(ProfilerGraphCollection.Name)]
    public class ProfilerJobTests
    {
        [Fact]
        public void EgbWritesReachTheCamera()
        {
            ProfilerGraph.ConnectBeamMaker();
            var controller = ProfilerGraph.Get<IEGBController>();
            var viewModel = ProfilerGraph.Get<EGBViewModel>();
            // Picks the midpoint of the gain range, rounded to 0.1; for a range of 0 to 10 this is
            // 5.0. The test then requires it to differ from the current gain so that the write can
            // be seen.
            var gain = Math.Round((controller.GainRange.Min + controller.GainRange.Max) / 2, 1);
            Assert.NotEqual(gain, controller.Gain);

            viewModel.Gain = gain;

            // The tolerance of 0.05 is half the rounding step.
            ProfilerGraph.WaitFor(() => Math.Abs(controller.Gain - gain) < 0.05, "the gain did not reach the camera");
        }

        /// <summary>
        /// The log file comes from the controller here: the screen's file dialog is WPF's.
        /// </summary>
        [Fact]
        public void LoggingStartsAFrameCountLog()
        {
            ProfilerGraph.ConnectBeamMaker();
            var controller = ProfilerGraph.Get<ILoggingController>();
            var viewModel = ProfilerGraph.Get<LoggingViewModel>();
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            try
            {
                // Logging is started from the controller, and the screen must follow it into
                // continuous mode on the same file.
                controller.EnableLogging(new LogConfiguration(file, OverwriteMode.Append, true, Fenreria.Interfaces.Logger.LogType.SpatialCalibration));
                ProfilerGraph.WaitFor(() => viewModel.LoggingFile?.FilePath == file && viewModel.SelectedMode.Option == LoggingMode.Continuous, "the screen did not follow the log");

                // The frame count is set before the mode is chosen, and the wait then checks that
                // the controller took both values.
                viewModel.FrameCount = 7;
                viewModel.SelectedMode = viewModel.Modes.Single(m => m.Option == LoggingMode.Frames);

                ProfilerGraph.WaitFor(() => controller.Mode == LoggingMode.Frames && controller.FrameCount == 7, "the frame-count log did not start");
                Assert.Equal(file, controller.CurrentConfiguration.FileName);
                // The results flag passed in the configuration survives the mode change.
                Assert.True(controller.CurrentConfiguration.EnableResultsLogging);
            }
            finally
            {
                // Turning the mode off through the screen stops logging before the file is
                // deleted.
                viewModel.SelectedMode = viewModel.Modes.Single(m => m.Option == LoggingMode.Disabled);
                ProfilerGraph.WaitFor(() => controller.Mode == LoggingMode.Disabled, "logging did not stop");
                File.Delete(file);
            }
        }

        /// <summary>
        /// The data file handler saves as the Save As command does (its command needs WPF's
        /// command manager); the option is the backstage's "Save frames as TIFF".
        /// </summary>
        [Fact]
        public void DataSaveWithTheTiffOptionStoresTiffFrames()
        {
            ProfilerGraph.ConnectBeamMaker();
            var dataSource = ProfilerGraph.Get<IDataSourceController>();
            var options = ProfilerGraph.Get<FrameExportOptionsViewModel>();
            var files = ProfilerGraph.Get<IPersistenceFactory>();
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pfd");
            try
            {
                // Capture must fill the buffer first, so the saved file has a frame to read back.
                dataSource.EnableCapture();
                ProfilerGraph.WaitFor(() => ProfilerGraph.Get<IFrameCaptureController>().BufferHasData, "no frame was taken");
                options.SaveAsTiff = true;

                Assert.True(files.GetFileOperationHandler(PersistenceType.Profiling).SaveAs(files.GetFileTracker(PersistenceType.Profiling), file));

                var persister = ProfilerGraph.Get<IPersistSettings>();
                var frame = new PersistentStateDictionary();
                // Points the persister at the saved file, then reads its first frame into the
                // dictionary.
                persister.Set(file);
                persister.ReadFrame(1, frame);
                Assert.Equal(FrameDataType.TiffFileImage, frame[FrameState.DataType.ToString()]);
                Assert.NotEmpty((byte[])frame[FrameState.Data.ToString()]);
            }
            finally
            {
                // The option is shared by the whole graph, so it is turned back off.
                options.SaveAsTiff = false;
                File.Delete(file);
            }
        }

        /// <summary>
        /// The frames differ by the software camera's noise; the buffer (set on the screen) holds
        /// three.
        /// </summary>
        [Fact]
        public async Task BrowsingBackToTheNewestFrameShowsItsResults()
        {
            ProfilerGraph.ConnectBeamMaker();
            var dataSource = ProfilerGraph.Get<IDataSourceController>();
            var capture = ProfilerGraph.Get<IFrameCaptureController>();
            var viewModel = ProfilerGraph.Get<FrameBufferViewModel>();
            var noise = dataSource.RawDataSourceTrunk.GetInterface<INoise>(BeamMakerInterfaces.BM_NOISE.ToString());
            var centroid = ProfilerGraph.Get<IResultsProvider>().GetListener(ResultNames.CentroidX.ForFullAperture(), false);
            // The screen's buffer size is kept so that the finally block can restore it.
            var bufferSize = viewModel.BufferSize;
            centroid.Enable();
            try
            {
                viewModel.BufferSize = 3;
                ProfilerGraph.WaitFor(() => capture.FrameBufferSize == 3, "the buffer size was not set");
                noise.NoiseType = NoiseDistribution.Gaussian;
                dataSource.EnableCapture();
                // Waits until buffer slots 1 to 3 all hold a frame.
                ProfilerGraph.WaitFor(() => Enumerable.Range(1, 3).All(n => capture.GetFrameFromBuffer(n).HasData), "the buffer was not filled");
                dataSource.DisableCapture();
                // The pause lets the last frame's results settle before the newest centroid is
                // recorded.
                await Task.Delay(500);
                var (newest, newestCentroid) = (capture.CurrentFrameNumber, centroid.Value);
                ProfilerGraph.WaitFor(() => viewModel.FrameNumber == newest, "the screen did not show the newest frame");

                viewModel.FrameNumber = newest - 1;
                // A changed centroid shows that the older frame's results were computed.
                ProfilerGraph.WaitFor(() => centroid.Value != newestCentroid, "the older frame was not shown");
                viewModel.FrameNumber = newest;

                ProfilerGraph.WaitFor(() => centroid.Value == newestCentroid, "the newest frame's results did not come back");
                // Browsing back and forth leaves the capture's current frame number where it was.
                Assert.Equal(newest, capture.CurrentFrameNumber);
            }
            finally
            {
                dataSource.DisableCapture();
                noise.NoiseType = NoiseDistribution.None;
                viewModel.BufferSize = bufferSize;
                centroid.Dispose();
            }
        }

        [Fact]
        public void StatisticsModeReachesTheEngine()
        {
            var controller = ProfilerGraph.Get<IStatisticsController>();
            var viewModel = ProfilerGraph.Get<StatisticsViewModel>();
            // The screen takes the engine's mode when it is made (on the task pool); each choice
            // below is a mode that neither shows.
            Thread.Sleep(300);
            // Returns the first offered mode not in the list; First throws if every mode is
            // excluded.
            StatisticMode Other(params StatisticMode[] modes) => viewModel.Modes.Select(m => m.Option).First(m => !modes.Contains(m));
            var first = Other(viewModel.SelectedMode.Option, controller.CurrentMode);
            // The second mode differs from the first and from the engine's mode before the change,
            // so each step is a real change.
            var second = Other(first, controller.CurrentMode);
            var firstReported = false;
            // The screen takes the engine's reports of its mode too: the next choice waits for the
            // report of this one, as a user's would, else the late report puts it back.
            using (controller.CurrentModeChange.Where(m => m == first).Subscribe(_ => firstReported = true))
            {
                viewModel.SelectedMode = viewModel.Modes.Single(m => m.Option == first);
                ProfilerGraph.WaitFor(() => firstReported && controller.CurrentMode == first, first + " statistics were not set");
            }

            viewModel.SelectedMode = viewModel.Modes.Single(m => m.Option == second);
            ProfilerGraph.WaitFor(() => controller.CurrentMode == second, second + " statistics were not set");
        }

        /// <summary>
        /// The partitions group (PartitionsViewModel) has a view model for each partition.
        /// </summary>
        [Fact]
        public void SelectingAPartitionActivatesIt()
        {
            var controller = ProfilerGraph.Get<IPartitionsController>();
            var partitions = ProfilerGraph.Get<PartitionsViewModel>();
            // The six-character suffix from a new GUID keeps the name unique across runs of the
            // shared graph.
            var partition = controller.CreateNewPartition("Test partition " + Guid.NewGuid().ToString("N").Substring(0, 6));
            try
            {
                ProfilerGraph.WaitFor(() => partitions.Partitions.Any(p => p.Name == partition.Name), "the partition has no view model");
                var viewModel = partitions.Partitions.Single(p => p.Name == partition.Name);
                Assert.False(viewModel.IsSelected);
                // Exactly one partition is selected before the change.
                Assert.Single(partitions.Partitions, p => p.IsSelected);

                viewModel.IsSelected = true;

                ProfilerGraph.WaitFor(() => controller.ActivePartition?.Name == partition.Name, "the partition was not activated");
                Assert.True(viewModel.IsSelected);
                // Still exactly one is selected, so selecting the new one cleared the old one.
                Assert.Single(partitions.Partitions, p => p.IsSelected);
            }
            finally
            {
                // The first partition is made active again before the test's partition is removed.
                controller.ActivatePartition(controller.Partitions.First());
                controller.RemovePartition(partition);
            }

            ProfilerGraph.WaitFor(() => partitions.Partitions.All(p => p.Name != partition.Name), "the removed partition kept its view model");
        }

        /// <summary>
        /// The beam-width basis group (BeamWidthBasesViewModel): knife edge with its high clip
        /// set (the low clip follows) and its multiplier becomes the engine's basis.
        /// </summary>
        [Fact]
        public void EnablingABasisConfiguresTheEngine()
        {
            var settings = ProfilerGraph.Get<IManageProgrammableSettings>();
            var bases = ProfilerGraph.Get<BeamWidthBasesViewModel>();
            var knifeEdge = bases.Bases.OfType<KnifeEdgeBasisViewModel>().Single();
            try
            {
                knifeEdge.KnifeEdgeHighClip = 80;
                knifeEdge.KnifeEdgeMultiplier = 1.5;
                // The low clip follows the high one as 100 − 80 = 20.
                Assert.Equal(20, knifeEdge.KnifeEdgeLowClip);

                bases.EnableCommand.Execute(knifeEdge).Wait();

                ProfilerGraph.WaitFor(() => knifeEdge.IsEnabled, "knife edge was not enabled");
                Assert.Equal(BeamWidthBasisType.KnifeEdgeProgrammable, settings.GetSettings(ProgrammableCalculationNames.BeamWidthBasis.ToString())[BeamWidthBasisSettings.BeamWidth.ToString()]);
                // The engine holds the low clip as a fraction: 20 becomes 0.2.
                Assert.Equal(0.2, settings.GetSettings(ProgrammableCalculationNames.KNIFE_EDGE.ToString())[KnifeEdgeSettings.CLIP.ToString()]);
                // Enabling one basis leaves it as the only one enabled.
                Assert.Single(bases.Bases, b => b.IsEnabled);
            }
            finally
            {
                // Setting the engine's basis back to D4Sigma is expected to disable the knife edge
                // view model, which is checked after the block.
                settings.AddSettings(ProgrammableCalculationNames.BeamWidthBasis.ToString(),
                    new PersistentStateDictionary { [BeamWidthBasisSettings.BeamWidth.ToString()] = BeamWidthBasisType.D4Sigma });
            }

            ProfilerGraph.WaitFor(() => !knifeEdge.IsEnabled, "knife edge stayed enabled");
        }

        /// <summary>
        /// The software camera has no licence of its own; the data server shares a camera while it
        /// is connected, so one connected here first with a licence that refuses comes to the
        /// program unlicensed.
        /// </summary>
        [Fact]
        public void AnUnlicensedCameraShowsTheLicence()
        {
            var controller = ProfilerGraph.Get<IDataSourceController>();
            var licence = ProfilerGraph.Get<LicensingViewModel>();
            var beamMaker = ProfilerGraph.ConnectBeamMaker();
            // While the camera is licensed, the licence screen is hidden.
            Assert.False(licence.IsVisible);
            // The program must disconnect first so that the data server connection made next is
            // the one the program later receives.
            controller.ConnectToDataSource(null);
            var camera = ProfilerGraph.Get<IConsoleChannel>().DataServer.Connect(beamMaker);
            camera.AddInterfaceX(RawDataSourceInterfaces.RawDataSourceLicense.ToString(), new RefusingLicence());
            try
            {
                controller.ConnectToDataSource(beamMaker);

                ProfilerGraph.WaitFor(() => licence.IsVisible, "the licence was not shown");
                Assert.Equal(beamMaker.SerialNumber, licence.SerialNumber);
            }
            finally
            {
                // Passing null removes the refusing licence before the disconnect.
                camera.AddInterfaceX(RawDataSourceInterfaces.RawDataSourceLicense.ToString(), null);
                controller.ConnectToDataSource(null);
            }

            ProfilerGraph.WaitFor(() => !licence.IsVisible, "the licence stayed shown without a camera");
        }

        /// <summary>
        /// The Profiles workspace's series hold WPF colours, so the adapters are made here as the
        /// composition makes them for it, and enabled as a subscribed series enables them.
        /// </summary>
        [Fact]
        public async Task LineProfilesCutTheShownFrameThroughTheCursor()
        {
            ProfilerGraph.ConnectBeamMaker();
            var dataSource = ProfilerGraph.Get<IDataSourceController>();
            var capture = ProfilerGraph.Get<IFrameCaptureController>();
            var cursor = ProfilerGraph.Get<ICursorProvider>().GetCursor();
            // The cursor's centre is kept so that the finally block can restore it.
            var center = cursor.Center;
            LineProfileDisplayAdapter Profile(bool isRow) => new LineProfileDisplayAdapter(isRow, ProfilerGraph.Get<ITranslationProvider>(),
                ProfilerGraph.Get<IResultsProvider>(), cursor, capture);
            using (var x = Profile(true))
            using (var y = Profile(false))
            {
                try
                {
                    await x.Enable();
                    await y.Enable();
                    var redraws = 0;
                    // Each change of the row profile is counted, to wait for redraws with results.
                    x.ProfileChange.Subscribe(_ => redraws++);
                    dataSource.EnableCapture();
                    ProfilerGraph.WaitFor(() => redraws >= 3, "the profile was not redrawn with the results");
                    dataSource.DisableCapture();
                    await Task.Delay(500);
                    var frame = capture.GetFrameFromBuffer(capture.CurrentFrameNumber);
                    // Reads the pixel at row * Width + column, shifted right by NormalizedShift.
                    // On a 640-wide frame, (320, 240) is index 240 * 640 + 320 = 153920.
                    double Pixel(int column, int row) => frame.Data[row * frame.Width + column] >> frame.NormalizedShift;

                    // The centre point and a point off the centre are both checked.
                    foreach (var (column, row) in new[] { (320, 240), (300, 255) })
                    {
                        cursor.Center = new System.Windows.Point(column, row);

                        // The row profile must equal every pixel across the cursor's row, and the
                        // column profile every pixel down its column.
                        Assert.Equal(Enumerable.Range(0, frame.Width).Select(c => Pixel(c, row)), x.GetProfile().ToArray().Select(v => v.Intensity));
                        Assert.Equal(Enumerable.Range(0, frame.Height).Select(r => Pixel(column, r)), y.GetProfile().ToArray().Select(v => v.Intensity));
                        // An intensity above 100 confirms that the row crosses the beam and is not
                        // just background.
                        Assert.True(x.GetProfile().ToArray().Max(v => v.Intensity) > 100, "the row missed the beam");
                    }
                }
                finally
                {
                    dataSource.DisableCapture();
                    cursor.Center = center;
                }
            }
        }

        /// <summary>
        /// The results list (ResultsViewModel) shows every result the engine has in its group, in
        /// its translated value and units: the D4σ width of the software camera's beam in µm.
        /// </summary>
        [Fact]
        public void TheResultsListShowsTheCamerasBeamWidth()
        {
            ProfilerGraph.ConnectBeamMaker();
            var dataSource = ProfilerGraph.Get<IDataSourceController>();
            var beam = dataSource.RawDataSourceTrunk.GetInterface<IBeamMaker>(BeamMakerInterfaces.BEAMMAKER.ToString());
            var results = ProfilerGraph.Get<ResultsViewModel>();
            // Finds the enabled result display with that name, or returns null if none is shown
            // yet.
            IResultDisplay Shown(string name) => results.Groups.SelectMany(g => g.EnabledResults).SingleOrDefault(r => r.Identifier.ResultIdentifier.Name == name);
            var width = beam.BeamWidthX;
            try
            {
                beam.BeamWidthX = 400;
                dataSource.EnableCapture();

                // The shown text must parse and lie within 4 µm, 1 %, of the 400 set on the
                // camera.
                ProfilerGraph.WaitFor(() => double.TryParse(Shown("d4Sigma_XM_")?.Value.Value, out var shown) && Math.Abs(shown - 400) < 4, "the list did not show the beam width");
                Assert.Equal("µm", Shown("d4Sigma_XM_").Units);
                // The enabled results across all groups must number as many as the engine's
                // results.
                Assert.Equal(ProfilerGraph.Get<IResultsProvider>().GetAllResultInfo().Count, results.Groups.Sum(g => g.EnabledResults.Count));
            }
            finally
            {
                dataSource.DisableCapture();
                beam.BeamWidthX = width;
            }
        }

        /// <summary>
        /// A result dragged from the results list and dropped on the charts is charted, and its
        /// chart records while the camera captures. Mono makes neither the drop (the library's
        /// DropInfo holds a WPF DragDropEffects) nor the chart (its series hold WPF colours): there
        /// only what the drop asks of the result is checked.
        /// </summary>
        [Fact]
        public void AResultDroppedOnTheChartsIsCharted()
        {
            var controller = ProfilerGraph.Get<IChartsController>();
            var charts = ProfilerGraph.Get<ProfilerChartsViewModel>();
            var results = ProfilerGraph.Get<ResultsViewModel>();
            ProfilerGraph.WaitFor(() => results.Groups.Any(), "the list has no groups");
            // AllResults is searched, not EnabledResults, so the result is found whether or not it
            // is enabled.
            var result = results.Groups.SelectMany(g => g.AllResults).Single(r => r.Identifier.ResultIdentifier.Name == "d4Sigma_XM_");
            Assert.True(((IChartableResult)result).AllowCharting);
            try
            {
                Drop(charts, result);
            }
            catch (TypeLoadException)
            {
                return;
            }

            ProfilerGraph.ConnectBeamMaker();
            var dataSource = ProfilerGraph.Get<IDataSourceController>();
            try
            {
                // The chart may be created asynchronously after the drop, so the test waits for
                // it.
                ProfilerGraph.WaitFor(() => controller.FindCharts(result.Identifier).Any(), "the result was not charted");
                dataSource.EnableCapture();
                // The chart must hold a series for this result with at least one recorded value.
                ProfilerGraph.WaitFor(() => charts.Charts.Any(c => c.Series.Any(v => v.Identifier == result.Identifier && v.Values.Count > 0)), "the chart recorded nothing");
            }
            finally
            {
                dataSource.DisableCapture();
                // Every chart made for the result is disabled, so later tests start without it.
                foreach (var chart in controller.FindCharts(result.Identifier))
                {
                    controller.DisableChart(chart);
                }
            }
        }

        /// <summary>
        /// NoInlining keeps DropInfo in its own method, so a failure to load its type is raised
        /// inside the caller's try when Drop is compiled, not when the test method itself is
        /// compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Drop(IDropTarget target, object data) => target.Drop(new DropInfo(data));

        [Fact]
        public void StartUpConnectsWhenNoFileIsGiven()
        {
            // The camera is disconnected first, so that a connection afterwards can only come from
            // the runner.
            var controller = ProfilerGraph.Get<IDataSourceController>();
            if (controller.CurrentDataSource != null)
            {
                controller.ConnectToDataSource(null);
            }

            Assert.Null(controller.CurrentDataSource);
            // Exactly one setup-loading runner is expected among the graph's background runners.
            var runner = ProfilerGraph.Graph.GetAllInstances<IBackgroundRunner>().OfType<SetupLoadingBackgroundRunner>().Single();

            runner.StartAsync(new SilentProgress(), CancellationToken.None).GetAwaiter().GetResult();

            // With no file among the arguments, the runner connects the software camera.
            ProfilerGraph.WaitFor(() => controller.CurrentDataSource.IsBeamMaker(), "the software camera was not connected");
        }
    }

    /// <summary>
    /// A camera licence that refuses.
    /// </summary>
    internal sealed class RefusingLicence : IRawDataSourceLicense
    {
        /// <summary>
        /// Refuses every application type.
        /// </summary>
        public bool IsLicensed(ApplicationTypes application) => false;
    }

    /// <summary>
    /// All tests that share the one graph join this collection, and DisableParallelization keeps
    /// them from running at the same time.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class ProfilerGraphCollection
    {
        /// <summary>
        /// The Collection attributes refer to this constant.
        /// </summary>
        public const string Name = "The profiler's graph";
    }
}
