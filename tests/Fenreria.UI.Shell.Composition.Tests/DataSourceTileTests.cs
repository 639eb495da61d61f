/*
 * Checks the software camera's data source tile through the shared profiler composition. The
 * tile's enable command connects and then disconnects the camera. Its capture command starts and
 * stops frames. A host started with -SkipConnect still lists the camera. Every test in the
 * collection shares one graph and runs one at a time, so each test first puts the data source into
 * the state it needs. View model state arrives asynchronously, so every check polls with
 * ProfilerGraph.WaitFor before it asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.UI.Configuration.Tests;
using EvsaLix.UI.UserInput;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Profiler.UI;
using Fenreria.UI.Client.Controllers;
using Xunit;

namespace Fenreria.UI.Shell.Composition.Tests
{
    /// <summary>
    /// The data sources' tiles (the ribbon's first group, DataSourceTilesLoader): the software
    /// camera's tile connects and disconnects it, and tells so.
    /// </summary>
    [Collection(ProfilerGraphCollection.Name)]
    public class DataSourceTileTests
    {
        [Fact]
        public void TheSoftwareCamerasTileConnectsItAndASecondRunDisconnectsIt()
        {
            var controller = ProfilerGraph.Get<IDataSourceController>();
            // The test needs the camera disconnected, because the tile must start disabled for the
            // assertion below.
            if (controller.CurrentDataSource != null)
            {
                controller.ConnectToDataSource(null);
            }

            // Refreshing lists the software camera so that a tile is made for it.
            controller.RefreshDataSources();
            var tiles = ProfilerGraph.Get<DataSourceTilesViewModel>();
            // Tiles appear asynchronously after the refresh, so the test polls for one.
            ProfilerGraph.WaitFor(() => tiles.Tiles.Any(t => t.DataSourceInfo.IsBeamMaker()), "the software camera has no tile");
            // Single fails if the camera has more than one tile, and IsType fails if its tile is
            // another view model type.
            var tile = Assert.IsType<BeamMakerDataSourceViewModel>(tiles.Tiles.Single(t => t.DataSourceInfo.IsBeamMaker()));
            var notices = new NoticeRecorder();
            // The recorder replaces the graph's user input, whose Snackbar is null, so the tile's
            // messages are captured.
            tile.UserInputProvider = notices;
            Assert.False(tile.IsEnabled);

            // The observable's Wait blocks until the command finishes. The tile's flags can still
            // update later, so the test polls afterwards.
            tile.EnableCommand.Execute().Wait();

            ProfilerGraph.WaitFor(() => tile.IsEnabled && tile.IsOnline, "the tile did not show the camera connected and online");
            Assert.True(controller.CurrentDataSource.IsBeamMaker());
            // The connect message must name the tile.
            Assert.Contains(notices.Snackbar, m => m.Contains(tile.Name));

            // A second run of the same command toggles the connection off.
            tile.EnableCommand.Execute().Wait();

            ProfilerGraph.WaitFor(() => !tile.IsEnabled && !tile.IsOnline, "the tile did not show the camera disconnected");
            Assert.Null(controller.CurrentDataSource);
            // The count of two is one message for the connect and one for the disconnect.
            Assert.Equal(2, notices.Snackbar.Count);
            Assert.Empty(notices.Alerts);

            // The same tile stays while the camera is listed.
            controller.RefreshDataSources();
            // Assert.Same needs the same instance, so the refresh must not rebuild the tile.
            Assert.Same(tile, tiles.Tiles.Single(t => t.DataSourceInfo.IsBeamMaker()));
        }

        [Fact]
        public void TheConnectedCamerasTileStartsAndStopsItsCapture()
        {
            // This returns the already connected camera if it is the software camera; otherwise it
            // connects one.
            var beamMaker = ProfilerGraph.ConnectBeamMaker();
            var tile = ProfilerGraph.Get<DataSourceTilesViewModel>().Tiles.Single(t => Equals(t.DataSourceInfo, beamMaker));
            ProfilerGraph.WaitFor(() => tile.IsEnabled, "the tile did not show the camera connected");
            var capture = ProfilerGraph.Get<IFrameCaptureController>();
            // This is the timestamp of the newest buffered frame, or null when the buffer has no
            // frame at that number.
            Func<DateTime?> lastFrame = () => capture.GetFrameFromBuffer(capture.CurrentFrameNumber)?.TimeStamp;
            var before = lastFrame();

            tile.CaptureCommand.Execute().Wait();

            // A timestamp different from the one before the start proves that a new frame came in.
            ProfilerGraph.WaitFor(() => tile.IsCapturing && lastFrame() != before, "no frame arrived after the start");

            tile.CaptureCommand.Execute().Wait();

            ProfilerGraph.WaitFor(() => !tile.IsCapturing, "the tile did not show the capture stopped");
            var stopped = lastFrame();
            // After the stop, a 300 ms pause with an unchanged timestamp shows that no further
            // frame arrived.
            Thread.Sleep(300);
            Assert.Equal(stopped, lastFrame());
        }

        /// <summary>
        /// Started with -SkipConnect (a host of its own, as Main builds it with that argument), the
        /// program connects nothing, yet the tiles list the software camera.
        /// </summary>
        [Fact]
        public void WithSkipConnectTheTilesListTheSoftwareCamera()
        {
            // A separate host built with the argument leaves the shared graph untouched, and
            // disposing it ends it.
            using (var host = ProfilerGraph.Build("-SkipConnect"))
            {
                // Runs the host's background runners as the program does at start-up.
                host.StartBackgroundRunnersAsync(new SilentProgress(), CancellationToken.None).GetAwaiter().GetResult();

                var tiles = host.Graph.GetInstance<DataSourceTilesViewModel>();

                ProfilerGraph.WaitFor(() => tiles.Tiles.Any(t => t.DataSourceInfo.IsBeamMaker()), "the software camera has no tile");
                Assert.Null(host.Graph.GetInstance<IDataSourceController>().CurrentDataSource);
            }
        }

        /// <summary>
        /// Records the tile's snackbar messages and alerts.
        /// </summary>
        private sealed class NoticeRecorder : IUserInputProvider, IDialogHost, ISnackbar, IAlertBar
        {
            /// <summary>
            /// Locked on add, because messages may come from threads other than the test's.
            /// </summary>
            public List<string> Snackbar { get; } = new List<string>();

            public List<string> Alerts { get; } = new List<string>();

            /// <summary>
            /// The recorder returns itself as the dialog host, so the snackbar and the alert bar
            /// resolve to it.
            /// </summary>
            public IDialogHost MainDialogHost => this;

            public IMessageBox MessageBox => null;

            /// <summary>
            /// Implemented explicitly, because the public Snackbar name is taken by the list.
            /// </summary>
            ISnackbar IDialogHost.Snackbar => this;

            public IAlertBar AlertBar => this;

            public ILightboxLauncher LightboxLauncher => null;

            public IProgressUpdater NewProgressUpdater() => new SilentProgress();

            public void ShowSnackbarMessage(SnackbarMessage message)
            {
                lock (Snackbar)
                {
                    Snackbar.Add(message.Text);
                }
            }

            /// <summary>
            /// Returns Disposable.Empty, so dismissing the alert does nothing.
            /// </summary>
            public IDisposable ShowAlert(AlertMessage message, UserInputPriority priority = UserInputPriority.Normal)
            {
                lock (Alerts)
                {
                    Alerts.Add(message.ToString());
                }

                return System.Reactive.Disposables.Disposable.Empty;
            }

            public Task PromptToSaveFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IOverwriteConfigurer overwriteConfigurer, IFileBrowserSettings settings) => Task.CompletedTask;

            public Task PromptToOpenFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IFileBrowserSettings settings) => Task.CompletedTask;

            /// <summary>
            /// Runs the work directly and shows no progress.
            /// </summary>
            public Task ShowIndeterminateProgressAsync(string message, Func<Task> work) => work();

            public Task ShowFriendlyIOErrorMessage(string message, IOException exception) => Task.CompletedTask;
        }
    }
}
