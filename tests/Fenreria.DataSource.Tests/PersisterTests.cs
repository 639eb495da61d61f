/*
 * Writes a setup dictionary and two tagged frames to a temp file through one Persister, and reads
 * them back through a second Persister on the same path. The reader must return the setup's
 * version value, report two persisted frames, return the second frame's state, and give a generic
 * error for a frame past the end. A fresh Frame given that state must match the original's data,
 * width and ZLocation tag.
 */
using System.IO;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.Setup;
using Fenreria.Setup;
using Fenreria.Shared;
using Xunit;

namespace Fenreria.DataSource.Tests
{
    public class PersisterTests
    {
        /// <summary>
        /// The save/load path: the setup, then caustic frames with their z tags, read back in order
        /// into other frames.
        /// </summary>
        [Fact]
        public void A_settings_file_gives_back_the_setup_and_each_frame_with_its_metadata()
        {
            var path = Path.GetTempFileName();
            try
            {
                var format = new RawFrame(2, 2, DataEncoding.Intel_16, 1, 1, BinType.Unsigned) { PixelScaleXum = 3.45 };
                var frames = new[] { new Frame(), new Frame() };
                for (int i = 0; i < 2; i++)
                {
                    // The last pixel differs between frames (4, then 5), so reading the wrong
                    // frame fails the data check.
                    frames[i].Fill(format, new[] { 1, 2, 3, 4 + i }, i + 1, 1.5);
                    // The z tags are 10 and 20, so the second frame must come back with 20.
                    frames[i].SetMetadata(FrameMetadataKeys.ZLocation, 10.0 * (i + 1));
                }

                var writer = new Persister(null);
                writer.Set(path);
                Assert.Equal(PersisterStatus.Success, writer.WriteSetup(new PersistentStateDictionary { { "StateVersion", new System.Version(1, 2) } }));
                foreach (var frame in frames)
                    Assert.Equal(PersisterStatus.Success, writer.WriteFrame(new PersistentStateDictionary { { "1", frame.GetState() } }));

                var reader = new Persister(null);
                reader.Set(path);
                var setup = new PersistentStateDictionary();
                Assert.Equal(PersisterStatus.Success, reader.ReadSetup(setup));
                Assert.Equal(new System.Version(1, 2), setup["StateVersion"]);
                // Two WriteFrame calls give a count of 2.
                Assert.Equal(2UL, reader.NumFramesPersisted);
                var second = new PersistentStateDictionary();
                // Frames are read by a 1-based index, so 2 is the second frame written.
                Assert.Equal(PersisterStatus.Success, reader.ReadFrame(2, second));
                // Index 3 is past the two frames written.
                Assert.Equal(PersisterStatus.FileBased_Core_GenericError, reader.ReadFrame(3, new PersistentStateDictionary()));

                var restored = new Frame();
                restored.SetState(second);
                Assert.Equal(frames[1].Data, restored.Data);
                Assert.Equal(2, restored.Width);
                Assert.Equal(20.0, restored.GetMetadata(FrameMetadataKeys.ZLocation));
            }
            finally
            {
                // The file is deleted even when an assertion fails.
                File.Delete(path);
            }
        }
    }
}
