using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration.Tests;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Setup;
using Fenreria.Setup;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Configuration;
using Fenreria.UI.Client.ViewModels;
using Xunit;

namespace Fenreria.UI.Client.Profiling.Tests
{
    /// <summary>
    /// Setup and data files through the client's persistence managers on the profiler trunk's
    /// settings file.
    /// </summary>
    public class PersistenceControllerTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" form gives every test instance its own folder, and xUnit makes a new
        /// instance for each test, so tests never see each other's files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ClientFiles" + Guid.NewGuid().ToString("N"));

        public PersistenceControllerTests()
        {
            // Only the root folder is made here; the DataSources subfolder that PersisterOf points
            // at is not created by the tests.
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes any DataSources subfolder; xUnit calls Dispose
            // after each test.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Takes the persister from the rig's trunk under the IPersistSettings interface name and
        /// points its DataSourceFolder inside the test folder, so data-source files stay in it;
        /// each call sets the same folder again.
        /// </summary>
        private Persister PersisterOf(ControllerRig rig)
        {
            var persister = rig.Trunk.GetInterface<Persister>(PersisterInterfaces.IPersistSettings.ToString());
            persister.DataSourceFolder = Path.Combine(_folder, "DataSources");
            return persister;
        }

        /// <summary>
        /// A setup file written through the manager holds what the application's parts store
        /// under "Setup" and gives it back when read; the camera's own settings are kept when
        /// another camera is chosen and brought back when it is chosen again.
        /// </summary>
        [Fact]
        public void A_setup_file_is_read_back_and_the_cameras_settings_follow_it()
        {
            var file = Path.Combine(_folder, "a.setup");
            using (var rig = new ControllerRig())
            using (var dataSource = rig.NewDataSourceController())
            using (var broadcaster = new StateBroadcaster())
            using (var setup = new SetupPersistenceManager(new Files(), PersisterOf(rig), dataSource, broadcaster))
            {
                // Stands in for what other parts of the application store: the store handler
                // copies it into the "Setup" state and the load handler writes it back, so after a
                // load it shows what the file held.
                var units = "mm";
                broadcaster.StoreStateForKey("Setup").Subscribe(n => n.State["Units"] = units);
                broadcaster.LoadStateForKey("Setup").Subscribe(n => units = (string)n.State["Units"]);
                rig.Connect(dataSource);
                var egb = ((ICoreLogicTrunk)dataSource.RawDataSourceTrunk).GetInterface<IEGB>(RawDataSourceInterfaces.IEGB.ToString());
                egb.Exposure = 3;

                // The save is made with "mm" and exposure 3; setting "in" afterwards means only
                // the "Setup" load handler can bring "mm" back.
                setup.Save(file, true, new SilentProgress());
                units = "in";
                setup.Load(file, new SilentProgress());

                Assert.Equal("mm", units);

                // Disconnecting and then writing 1 through the old reference, before reconnecting,
                // checks that the camera comes back with the exposure of 3 it had at disconnect,
                // not with the later write.
                dataSource.ConnectToDataSource(null);
                egb.Exposure = 1;
                rig.Connect(dataSource);
                // Fetched again after reconnecting, so the assertion reads the interface of the
                // camera that is connected now.
                egb = ((ICoreLogicTrunk)dataSource.RawDataSourceTrunk).GetInterface<IEGB>(RawDataSourceInterfaces.IEGB.ToString());

                Assert.Equal(3.0, egb.Exposure);
                dataSource.ConnectToDataSource(null);
            }
        }

        /// <summary>
        /// A setup just saved has no changes; changing a camera setting gives it changes, and
        /// loading the file again takes them away. The setup holds the trunk's state, as the
        /// shell stores it, and the camera's settings.
        /// </summary>
        [Fact]
        public void The_setup_has_changes_after_a_camera_setting_changes_but_not_after_a_save_or_load()
        {
            var file = Path.Combine(_folder, "b.setup");
            using (var rig = new ControllerRig())
            using (var dataSource = rig.NewDataSourceController())
            using (var broadcaster = new StateBroadcaster())
            using (var setup = new SetupPersistenceManager(new Files(), PersisterOf(rig), dataSource, broadcaster))
            using (var selector = new PersisterSelector(new NoAppSettings(), broadcaster))
            using (var tracker = new Tracker(setup, selector, broadcaster))
            {
                rig.Connect(dataSource);
                // The raw data source trunk is used as IPersistent so that all of the camera's
                // settings are stored and restored as one entry.
                var camera = (IPersistent)dataSource.RawDataSourceTrunk;
                // The store handler copies each entry of the rig trunk's GetState into the "Setup"
                // state and adds the camera's whole state under "Camera".
                broadcaster.StoreStateForKey("Setup").Subscribe(n =>
                {
                    foreach (var entry in rig.Trunk.GetState())
                    {
                        n.State.Add(entry.Key, entry.Value);
                    }

                    n.State["Camera"] = camera.GetState();
                });
                // The load handler casts the "Camera" entry back to IPersistentStateDictionary and
                // hands it to the camera; this is what takes the exposure from 4 back to 3 on the
                // load below.
                broadcaster.LoadStateForKey("Setup").Subscribe(n => camera.SetState((IPersistentStateDictionary)n.State["Camera"]));
                var egb = ((ICoreLogicTrunk)dataSource.RawDataSourceTrunk).GetInterface<IEGB>(RawDataSourceInterfaces.IEGB.ToString());
                egb.Exposure = 3;

                // Saving through the tracker rather than the manager is what marks the setup as
                // unchanged, which the next assertion checks.
                tracker.Save(file, true, new SilentProgress());

                Assert.False(tracker.HasChanges);

                // Only the camera's exposure changes here, with no save or load, so HasChanges
                // becoming true shows that the tracker notices changes to camera settings.
                egb.Exposure = 4;

                Assert.True(tracker.HasChanges);

                // Loading the saved file brings back exposure 3 and clears the changes flag.
                tracker.Load(file, new SilentProgress());

                Assert.Equal(3.0, egb.Exposure);
                Assert.False(tracker.HasChanges);
                dataSource.ConnectToDataSource(null);
            }
        }

        /// <summary>
        /// The buffered frames saved to a data file with the settings are counted in it and
        /// loaded back into the buffer over later frames.
        /// </summary>
        [Fact]
        public void Buffered_frames_are_saved_to_a_data_file_and_loaded_back()
        {
            var file = Path.Combine(_folder, "frames.data");
            using (var rig = new ControllerRig())
            using (var dataSource = rig.NewDataSourceController())
            using (var capture = rig.NewFrameCaptureController())
            using (var broadcaster = new StateBroadcaster())
            using (var setup = new SetupPersistenceManager(new Files(), PersisterOf(rig), dataSource, broadcaster))
            using (var data = new DataPersistenceManager(new Files(), setup, capture, PersisterOf(rig), dataSource, broadcaster))
            {
                rig.Connect(dataSource);
                // A buffer of 3 frames and a run of 3 frames fill the buffer exactly, so indices 1
                // to 3 all hold frames.
                capture.FrameBufferSize = 3;
                rig.Run(dataSource, capture, 3);
                // Clone copies each frame's pixel array, so frames captured later cannot change
                // the copies used for comparison.
                var saved = Enumerable.Range(1, 3).Select(n => (int[])capture.GetFrameFromBuffer(n).Data.Clone()).ToList();

                // The file's details must report the 3 buffered frames.
                data.Save(file, DataPersistenceConfiguration.ForSave(3, 1, true, true), new SilentProgress());

                Assert.Equal(3, data.GetDataFileDetails(file).FrameCount);
                ((ICoreLogicTrunk)dataSource.RawDataSourceTrunk).GetInterface<IEGB>(RawDataSourceInterfaces.IEGB.ToString()).Exposure /= 2;
                // Halving the exposure makes the next 3 frames differ from the saved ones, and the
                // NotEqual check confirms this before loading, so the final equality can only come
                // from the file.
                rig.Run(dataSource, capture, 3);
                Assert.NotEqual(saved[0], capture.GetFrameFromBuffer(1).Data);

                // After the load, frames 1 to 3 must match the saved copies element by element.
                data.Load(file, DataPersistenceConfiguration.ForLoad(1, 3, 1, false, false), new SilentProgress());

                Assert.Equal(saved, Enumerable.Range(1, 3).Select(n => capture.GetFrameFromBuffer(n).Data));
                dataSource.ConnectToDataSource(null);
            }
        }

        /// <summary>
        /// When the program is asked to close, a running capture is stopped and the close
        /// goes on.
        /// </summary>
        [Fact]
        public void Closing_the_program_stops_the_capture()
        {
            using (var rig = new ControllerRig())
            using (var dataSource = rig.NewDataSourceController())
            using (var capture = rig.NewFrameCaptureController())
            {
                rig.Connect(dataSource);
                // An infinite frame count keeps the capture running, so only the shutdown handler
                // can stop it.
                capture.SetFrameCaptureCount(EvsaLix.Extensions.ValueTypes.FrameCount.Infinite);
                dataSource.EnableCapture();
                Assert.True(capture.IsCapturing);

                // The notification carries a null first argument and the default cause; Result
                // blocks until the handler's task ends, and false means the close is not
                // cancelled.
                var cancel = new DataSourceStopShutdownHandler(dataSource).ShouldCancelShutdown(new EvsaLix.UI.ShutdownNotification(null, default(EvsaLix.UI.ShutdownCause))).Result;

                Assert.False(cancel);
                Assert.False(capture.IsCapturing);
                dataSource.ConnectToDataSource(null);
            }
        }

        /// <summary>
        /// A save or save-as whose file dialog the user cancelled ends neither saved nor failed.
        /// </summary>
        [Fact]
        public async Task A_cancelled_save_dialog_is_neither_a_save_nor_an_error()
        {
            using (var rig = new ControllerRig())
            using (var dataSource = rig.NewDataSourceController())
            using (var broadcaster = new StateBroadcaster())
            using (var setup = new SetupPersistenceManager(new Files(), PersisterOf(rig), dataSource, broadcaster))
            using (var selector = new PersisterSelector(new NoAppSettings(), broadcaster))
            using (var tracker = new Tracker(setup, selector, broadcaster))
            using (var screen = new SetupScreen(new Files(tracker, new CancelledDialog()), broadcaster))
            {
                // Save and SaveAs go through the same checks, each with a fresh FileRequest.
                foreach (var save in new Func<FileRequest, Task<Exception>>[] { screen.Save, screen.SaveAs })
                {
                    var request = new FileRequest();
                    // The exception each save returns is passed to Complete; because
                    // CancelledDialog returns false from both Save and SaveAs, the request must
                    // end unsuccessful and with no exception.
                    request.Complete(await save(request));

                    Assert.False(request.IsSuccessful);
                    Assert.Null(request.Exception);
                }
            }
        }

        /// <summary>
        /// The setup tracker of a program with no default setup and no auto-save.
        /// </summary>
        private sealed class Tracker : SetupTracker
        {
            /// <summary>
            /// Passes a NoUser, so any prompt the tracker tries throws NotSupportedException, and a
            /// logger from the default factory.
            /// </summary>
            public Tracker(ISetupPersistenceManager setupManager, IPersisterSelector persisterSelector, IStateBroadcaster stateBroadcaster)
                : base(setupManager, persisterSelector, new NoUser(), EvsaLix.Diagnostics.AppLogger.DefaultFactory.CreateLogger<Tracker>(), stateBroadcaster)
            {
            }

            public override bool AutoSave => false;

            protected override string GetDefaultPath() => null;
        }

        /// <summary>
        /// Application settings that hold nothing.
        /// </summary>
        private sealed class NoAppSettings : IAppSettings
        {
            public bool HasChanges => false;

            /// <summary>
            /// Every lookup misses and gives default(T).
            /// </summary>
            public bool TryGetValue<T>(SettingPath path, string key, out T value)
            {
                value = default(T);
                return false;
            }

            /// <summary>
            /// Writes are dropped, so HasChanges stays false.
            /// </summary>
            public void SetValue<T>(SettingPath path, string key, T value)
            {
            }

            public void Persist()
            {
            }
        }

        /// <summary>
        /// A user who is never asked anything.
        /// </summary>
        private sealed class NoUser : IUserInputProvider
        {
            /// <summary>
            /// Every member throws NotSupportedException, so a test that reaches a prompt fails
            /// instead of waiting on a dialog.
            /// </summary>
            public IDialogHost MainDialogHost => throw new NotSupportedException();

            public Task PromptToSaveFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IOverwriteConfigurer overwriteConfigurer, IFileBrowserSettings settings) => throw new NotSupportedException();

            public Task PromptToOpenFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IFileBrowserSettings settings) => throw new NotSupportedException();

            public Task ShowIndeterminateProgressAsync(string message, Func<Task> work) => throw new NotSupportedException();

            public Task ShowFriendlyIOErrorMessage(string message, IOException exception) => throw new NotSupportedException();
        }

        /// <summary>
        /// Setup and data files on the disk, with no prompts.
        /// </summary>
        private sealed class Files : IPersistenceFactory
        {
            private readonly IFileTracker _tracker;
            private readonly IFileOperationHandler _handler;

            /// <summary>
            /// Both collaborators are optional; only the cancelled-save test passes them.
            /// </summary>
            public Files(IFileTracker tracker = null, IFileOperationHandler handler = null)
            {
                _tracker = tracker;
                _handler = handler;
            }

            /// <summary>
            /// Every persistence type reads and writes the real disk.
            /// </summary>
            public IFileSystem GetFileSystem(PersistenceType persistenceType) => System.IO.FileSystem.Default;

            public IFileProxy GetFileProxy(PersistenceType persistenceType) => throw new NotSupportedException();

            /// <summary>
            /// Without a tracker this throws, so tests that do not pass one must never reach it.
            /// </summary>
            public IFileTracker GetFileTracker(PersistenceType persistenceType) => _tracker ?? throw new NotSupportedException();

            /// <summary>
            /// Gives the handler that was passed, or null.
            /// </summary>
            public IFileOperationHandler GetFileOperationHandler(PersistenceType persistenceType) => _handler;
        }

        /// <summary>
        /// File operations whose dialog the user cancels.
        /// </summary>
        private sealed class CancelledDialog : IFileOperationHandler
        {
            public IObservable<string> Opened => throw new NotSupportedException();

            public bool Open(IFileProxy fileProxy, string path) => throw new NotSupportedException();

            public bool Save(IFileProxy fileProxy, string path) => false;

            public bool SaveAs(IFileProxy fileProxy, string path) => false;

            public bool CanOpenFile(IFileProxy fileProxy, string path) => throw new NotSupportedException();
        }

        /// <summary>
        /// The setup file screen, with its saves called as its commands call them (the commands
        /// themselves need WPF).
        /// </summary>
        private sealed class SetupScreen : SetupPersistenceViewModel
        {
            public SetupScreen(IPersistenceFactory persistenceFactory, IStateBroadcaster stateBroadcaster)
                : base(persistenceFactory, stateBroadcaster)
            {
            }

            /// <summary>
            /// Hides the base members with new and calls them, so the test can await Save and
            /// SaveAs directly.
            /// </summary>
            public new Task<Exception> Save(FileRequest fileRequest) => base.Save(fileRequest);

            public new Task<Exception> SaveAs(FileRequest fileRequest) => base.SaveAs(fileRequest);
        }
    }
}
