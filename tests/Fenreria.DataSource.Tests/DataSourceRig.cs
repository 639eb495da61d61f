/*
 * Builds a data-source trunk under a parent trunk, looks up its interfaces by string key, and
 * captures frames for tests. Capture registers a fresh Recorder as a frame computer and sets the
 * frame count on the CAPTURE interface. It arms WhenStopped before Start, waits up to ten seconds
 * for the source to leave Running, and then unregisters the recorder. FrameCopy keeps a cloned
 * pixel array next to a reference to the live frame, so tests can check both the counts and which
 * buffer slot the frame occupied. Recorder copies the frame it last received each time it
 * computes, and appends its priority to a log that recorders can share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.DataSource.Tests
{
    /// <summary>
    /// A data-source trunk under a plain parent trunk, and frame capture through its keys.
    /// </summary>
    internal sealed class DataSourceRig : IDisposable
    {
        public DataSourceRig()
        {
            Parent = new CoreLogicTrunk();
            // The trunk is given the parent at construction; the tests use Parent to register keys
            // that the trunk itself does not hold.
            Trunk = new DataSourceCoreLogicTrunk(Parent);
        }

        public CoreLogicTrunk Parent { get; }

        public DataSourceCoreLogicTrunk Trunk { get; }

        /// <summary>
        /// Each access looks the interface up again, so the key strings must match those the trunk
        /// registers.
        /// </summary>
        public ISourceSelectConnect SourceSelect => Trunk.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT");

        public IManageFrameComputers Computers => Trunk.GetInterface<IManageFrameComputers>("FRAME_COMPUTER_MANAGER");

        public ISourceStartStop Source => Trunk.GetInterface<ISourceStartStop>("START_STOP_SOURCE");

        public IFrameBuffer Buffer => Trunk.GetInterface<IFrameBuffer>("FRAMEBUFFER");

        /// <summary>
        /// This depends on the current selection, so it is only usable after SelectDataSource.
        /// </summary>
        public ISupportGetInterfaceX Camera => SourceSelect.RawDataSourceTrunk;

        public void SelectBeamMaker()
        {
            var finder = Trunk.GetInterface<IDataSourceFinder>("DS_FINDER");
            // Single throws unless the finder lists exactly one beam-maker source.
            SourceSelect.SelectDataSource(finder.EnumerateDataSources().Single(ds => ds.IsBeamMaker()));
        }

        /// <summary>
        /// Starts the source for count frames and returns them as the computers saw them.
        /// </summary>
        public List<FrameCopy> Capture(int count)
        {
            // The recorder gets its own empty log that nothing else reads; only Frames is used.
            var recorder = new Recorder(FrameComputingPriority.Medium, new List<string>());
            Computers.AddFrameComputer(recorder);
            Trunk.GetInterface<ICapture>("CAPTURE").NumFramesToProcess = count;
            // Armed before Start, so a run that stops at once is still seen.
            var stopped = WhenStopped();
            Source.Start();
            Assert.True(stopped.Wait(TimeSpan.FromSeconds(10)), "the source did not stop");
            // Removing the recorder stops later captures from adding frames to it.
            Computers.RemoveFrameComputer(recorder);
            return recorder.Frames;
        }

        /// <summary>
        /// Set when the source next leaves Running.
        /// </summary>
        public ManualResetEventSlim WhenStopped()
        {
            // The event is never reset, so it reports only the first time the status leaves
            // Running.
            var stopped = new ManualResetEventSlim();
            var router = new SourceStartStopChangeRouter();
            // The router is never removed, so each call adds one more callback for the life of the
            // rig.
            router.SourceStatusChange += s =>
            {
                // Any status other than Running counts as stopped.
                if (((ISourceStartStop)s).Status != DataSourceStatus.Running)
                    stopped.Set();
            };
            Source.AddCallback(router);
            return stopped;
        }

        public void Dispose()
        {
            // Only the trunk is disposed here.
            Trunk.Dispose();
        }
    }

    internal sealed class FrameCopy
    {
        /// <summary>
        /// The data array is cloned, so the copy keeps its counts when the buffer slot is reused;
        /// Frame keeps the live object so tests can compare it by reference with buffer slots.
        /// </summary>
        public FrameCopy(IFrame frame)
        {
            (Frame, Width, Height, Data, PixelScaleXum, AutoX, SequenceID) =
                (frame, frame.Width, frame.Height, (int[])frame.Data.Clone(), frame.PixelScaleXum, frame.AutoX, frame.SequenceID);
        }

        public IFrame Frame { get; }

        public int Width { get; }

        public int Height { get; }

        public int[] Data { get; }

        public double PixelScaleXum { get; }

        public ProcessingStatus AutoX { get; }

        public ulong SequenceID { get; }

        /// <summary>
        /// The largest raw count; Max throws on an empty array.
        /// </summary>
        public int Peak => Data.Max();

        /// <summary>
        /// Centroid (pixels) and second-moment (4 sigma) diameters (microns) along X and Y.
        /// </summary>
        public (double X, double Y, double WidthX, double WidthY) Moments()
        {
            // Running sums of intensity, first moments and second moments over the whole frame.
            double sum = 0, sx = 0, sy = 0, sxx = 0, syy = 0;
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    // Pixel centres sit at index plus 0.5, so all intensity in pixel (2, 3) gives
                    // a centroid of (2.5, 3.5) and zero width.
                    double v = Data[y * Width + x], px = x + 0.5, py = y + 0.5;
                    (sum, sx, sy, sxx, syy) = (sum + v, sx + v * px, sy + v * py, sxx + v * px * px, syy + v * py * py);
                }
            }

            double cx = sx / sum, cy = sy / sum;
            // Variance is E[x²] minus the centroid squared, and the width is 4 sigma in pixels
            // times PixelScaleXum; the X scale applies to both axes. For example, equal counts at
            // x = 0 and x = 1 give centres 0.5 and 1.5, a centroid of 1, E[x²] = 1.25, a variance
            // of 0.25 and a width of 2 pixels. An all-zero frame gives NaN.
            return (cx, cy, 4 * Math.Sqrt(sxx / sum - cx * cx) * PixelScaleXum, 4 * Math.Sqrt(syy / sum - cy * cy) * PixelScaleXum);
        }
    }

    /// <summary>
    /// A frame computer that notes each frame it computes, and its own name in a shared log.
    /// </summary>
    internal sealed class Recorder : IFrameComputer
    {
        /// <summary>
        /// This list may be shared between recorders; the lock serialises appends from recorders
        /// that share it.
        /// </summary>
        private readonly List<string> _log;
        /// <summary>
        /// The last frame handed over by ReceiveFrame; ComputeFrame reads it.
        /// </summary>
        private IFrame _received;

        public Recorder(FrameComputingPriority priority, List<string> log)
        {
            (ComputingPriority, _log) = (priority, log);
        }

        public FrameComputingPriority ComputingPriority { get; }

        public List<FrameCopy> Frames { get; } = new List<FrameCopy>();

        public Action OnCompute { get; set; }

        public void ReceiveFrame(IFrame frame) => _received = frame;

        public void ComputeFrame()
        {
            lock (_log)
                _log.Add(ComputingPriority + (_received == null ? " without frame" : string.Empty));
            Frames.Add(new FrameCopy(_received));
            // This runs after the frame is recorded, so a callback that stops the frames still
            // leaves this frame in Frames.
            OnCompute?.Invoke();
        }
    }
}
