/*
 * Checks the application trunk's persister writing and reading setup and data files, as the
 * client's persistence managers do. The first test writes camera and trunk state to a named setup
 * file and to the camera's own file. It reads both back into a second rig and compares exposure,
 * gain, gamma and a programmable setting. The second test writes a setup, a data state and three
 * buffered frames to a data file, reopens it, and loads one stored frame into a different buffer
 * slot. Each test instance creates its own temporary folder and deletes it with its contents in
 * Dispose.
 */
using System;
using System.IO;
using System.Linq;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.Setup;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Profiler.Tests
{
    /// <summary>
    /// Setup and data files through the application trunk's settings file, as the
    /// client's persistence managers write and read them.
    /// </summary>
    [Collection("Profiler trunk")]
    public class PersistenceTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix keeps two instances from sharing a folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ProfilerFiles" + Guid.NewGuid().ToString("N"));

        public PersistenceTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Every test gets the persister through this method, so its DataSourceFolder always lies
        /// under the temporary folder that Dispose removes.
        /// </summary>
        private Persister PersisterOf(ProfilerRig rig)
        {
            var persister = rig.Trunk.GetInterface<Persister>(PersisterInterfaces.IPersistSettings.ToString());
            persister.DataSourceFolder = Path.Combine(_folder, "DataSources");
            return persister;
        }

        /// <summary>
        /// A setup file holds the camera's settings and the application's; read back into another
        /// trunk it brings them back. The camera's own file does the same by its name.
        /// </summary>
        [Fact]
        public void A_setup_file_is_read_back_with_the_camera_and_calculation_settings()
        {
            var file = Path.Combine(_folder, "a.setup");
            // The camera info is kept outside the first rig so the second rig can select the same
            // camera's own file.
            IDSInfo camera;
            using (var rig = new ProfilerRig())
            {
                rig.ConnectBeamMaker();
                camera = rig.SourceSelect.DataSourceInfo;
                var egb = rig.RawTrunk.GetInterface<IEGB>(RawDataSourceInterfaces.IEGB.ToString());
                // Non-default values (exposure 3, gain 2, gamma 1.5, clip 42) make the round trip
                // visible.
                egb.Exposure = 3;
                egb.Gain = 2;
                rig.RawTrunk.GetInterface<IRawDataSource>(RawDataSourceInterfaces.IRawDataSource.ToString()).Gamma = 1.5;
                rig.ResultEngine.GetInterface<IManageProgrammableSettings>(ResultEngineInterfaces.IManageProgrammableSettings.ToString())
                    .AddSettings(ProgrammableCalculationNames.PercentPeak.ToString(), new PersistentStateDictionary { [PercentPeakSettings.ClipPercent.ToString()] = 42.0 });
                var persister = PersisterOf(rig);
                // There are two entries: the camera trunk's state under the CameraState key and
                // the application trunk's state under "Trunk"; the read side looks them up by the
                // same keys.
                var setup = new PersistentStateDictionary
                {
                    [IsoStoreState.CameraState.ToString()] = ((IPersistent)rig.RawTrunk).GetState(),
                    ["Trunk"] = rig.Trunk.GetState(),
                };

                // Set chooses the target before each write: first the named file, then, below, the
                // camera's own file by its data source info.
                persister.Set(file);
                Assert.Equal(PersisterStatus.NoError, persister.WriteSetup(setup));
                persister.Set(camera);
                // The camera's own file holds only the camera state.
                Assert.Equal(PersisterStatus.NoError, persister.WriteSetup(new PersistentStateDictionary { [IsoStoreState.CameraState.ToString()] = ((IPersistent)rig.RawTrunk).GetState() }));
            }

            // A second rig starts from default state, so the values found must come from the
            // files.
            using (var rig = new ProfilerRig())
            {
                rig.ConnectBeamMaker();
                var persister = PersisterOf(rig);
                var read = new PersistentStateDictionary();
                persister.Set(file);
                // ReadSetup fills the dictionary it is given; the entries are then cast back and
                // applied to each trunk.
                Assert.Equal(PersisterStatus.NoError, persister.ReadSetup(read));
                ((IPersistent)rig.RawTrunk).SetState((IPersistentStateDictionary)read[IsoStoreState.CameraState.ToString()]);
                rig.Trunk.SetState((IPersistentStateDictionary)read["Trunk"]);

                var egb = rig.RawTrunk.GetInterface<IEGB>(RawDataSourceInterfaces.IEGB.ToString());
                // The tuple compares exposure and gain in a single assertion.
                Assert.Equal((3.0, 2.0), (egb.Exposure, egb.Gain));
                Assert.Equal(1.5, rig.RawTrunk.GetInterface<IRawDataSource>(RawDataSourceInterfaces.IRawDataSource.ToString()).Gamma);
                Assert.Equal(42.0, rig.ResultEngine.GetInterface<IManageProgrammableSettings>(ResultEngineInterfaces.IManageProgrammableSettings.ToString())
                    .GetSettings(ProgrammableCalculationNames.PercentPeak.ToString())[PercentPeakSettings.ClipPercent.ToString()]);

                // Exposure is set to 1 so that reading the camera's own file visibly brings back
                // 3.
                egb.Exposure = 1;
                var own = new PersistentStateDictionary();
                persister.Set(camera);
                Assert.Equal(PersisterStatus.NoError, persister.ReadSetup(own));
                ((IPersistent)rig.RawTrunk).SetState((IPersistentStateDictionary)own[IsoStoreState.CameraState.ToString()]);
                // Only the camera state was applied from this file, and it restores exposure to
                // the saved 3.
                Assert.Equal(3.0, egb.Exposure);
            }
        }

        /// <summary>
        /// A data file holds the setup, a data state and the buffered frames; the frames are read
        /// back into the buffer by their number in the file.
        /// </summary>
        [Fact]
        public void A_data_file_gives_back_its_frames_and_data_state()
        {
            var file = Path.Combine(_folder, "frames.data");
            using (var rig = new ProfilerRig())
            {
                rig.ConnectBeamMaker();
                // The frame buffer's frames are numbered from 1, as the loops and GetFrame calls
                // here use them.
                var buffer = rig.DataSource.GetInterface<IFrameBuffer>(DataSourceInterfaces.IFrameBufferTrunk.ToString());
                buffer.NumFrames = 3;
                rig.Run(3);
                // Clones of frames 1 to 3 are taken now because the five-frame run below refills
                // the buffer.
                var saved = Enumerable.Range(1, 3).Select(n => (int[])buffer.GetFrame(n).Data.Clone()).ToList();
                var persister = PersisterOf(rig);

                persister.Set(file);
                // The setup and data writes are not checked here; only the frame writes are
                // asserted.
                persister.WriteSetup(rig.Trunk.GetState());
                persister.WriteData(new PersistentStateDictionary { ["Comment"] = "three frames" });
                for (int n = 1; n <= 3; n++)
                    Assert.Equal(PersisterStatus.NoError, persister.WriteFrame(new PersistentStateDictionary { [n.ToString()] = buffer.GetFrame(n).GetState() }));

                // Growing the buffer to 5 and refilling it means the frame read later cannot still
                // be in memory.
                buffer.NumFrames = 5;
                rig.Run(5);
                // Setting the same file again reopens it, and the counts below are read from it.
                persister.Set(file);
                var data = new PersistentStateDictionary();

                // Three frames were persisted, from a buffer of three.
                Assert.Equal(3UL, persister.NumFramesPersisted);
                Assert.Equal(3, persister.PersistedFrameBufferSize);
                Assert.Equal(PersisterStatus.NoError, persister.ReadData(data));
                Assert.Equal("three frames", data["Comment"]);
                var frameState = new PersistentStateDictionary();
                Assert.Equal(PersisterStatus.NoError, persister.ReadFrame(2, frameState));
                // Slot 4 exists only in the five-frame buffer; its contents are replaced by file
                // frame 2.
                IFrame slot = buffer.GetFrame(4);
                slot.SetState(frameState);
                // After SetState the slot is given the number the frame had in the file.
                slot.SequenceID = 2;
                // saved[1] is frame 2, because the list is zero-based while frame numbers start at
                // 1.
                Assert.Equal(saved[1], slot.Data);
                // Frame 4 was never written, so reading it returns the generic error.
                Assert.Equal(PersisterStatus.FileBased_Core_GenericError, persister.ReadFrame(4, frameState));
            }
        }
    }
}
