using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Source.BeamMaker;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Profiler.Tests
{
    /// <summary>
    /// The profiler's application trunk as the shell's composition creates it, its sub-trunks by
    /// the keys the composition asks for, and the software camera. Disposing stops the frames and
    /// releases the camera.
    /// </summary>
    internal sealed class ProfilerRig : IDisposable
    {
        public ProfilerRig()
        {
            Trunk = new ProfilerCoreLogicTrunk();
        }

        public ProfilerCoreLogicTrunk Trunk { get; }

        public ICoreLogicTrunk DataSource => Trunk.GetInterface<ICoreLogicTrunk>(DataSourceInterfaces.ISupportInterfaceX.ToString());

        public ICoreLogicTrunk ResultEngine => Trunk.GetInterface<ICoreLogicTrunk>(ResultEngineInterfaces.RESULT_ENGINE.ToString());

        public ISourceSelectConnect SourceSelect => DataSource.GetInterface<ISourceSelectConnect>(DataSourceInterfaces.ISourceSelectConnect.ToString());

        public ISourceStartStop Source => DataSource.GetInterface<ISourceStartStop>(DataSourceInterfaces.ISourceStartStopTrunk.ToString());

        public ICapture Capture => DataSource.GetInterface<ICapture>(DataSourceInterfaces.ICaptureTrunk.ToString());

        /// <summary>
        /// The selected camera's trunk, as the composition looks it up each time.
        /// </summary>
        public ICoreLogicTrunk RawTrunk => DataSource.GetInterface<ICoreLogicTrunk>(RawDataSourceInterfaces.ISupportInterfaceX.ToString());

        public BeamMakerCamera Camera => RawTrunk.GetInterface<BeamMakerCamera>(RawDataSourceInterfaces.IRawDataSourceTrunk.ToString());

        /// <summary>
        /// Connects the software camera with a still beam: no noise, centred, the given 4 sigma
        /// widths (microns).
        /// </summary>
        public BeamMakerCamera ConnectBeamMaker(double widthX = 400, double widthY = 300)
        {
            var finder = DataSource.GetInterface<IDataSourceFinder>(DataSourceInterfaces.IDataSourceFinder.ToString());
            SourceSelect.SelectDataSource(finder.EnumerateDataSources().Single(ds => ds.IsBeamMaker()));
            var camera = Camera;
            camera.NoiseType = NoiseDistribution.None;
            camera.BeamWidthX = widthX;
            camera.BeamWidthY = widthY;
            return camera;
        }

        /// <summary>
        /// Runs the source for count frames and waits for it to stop by itself.
        /// </summary>
        public void Run(int count)
        {
            Capture.NumFramesToProcess = count;
            var stopped = new ManualResetEventSlim();
            var router = new SourceStartStopChangeRouter();
            router.SourceStatusChange += s =>
            {
                if (((ISourceStartStop)s).Status != DataSourceStatus.Running)
                    stopped.Set();
            };
            Source.AddCallback(router);
            Source.Start();
            Assert.True(stopped.Wait(TimeSpan.FromSeconds(20)), "the source did not stop");
            Source.RemoveCallback(router);
        }

        /// <summary>
        /// Copies of the frames the frame computers are handed while it is in use.
        /// </summary>
        public FrameRecorder Record()
        {
            var recorder = new FrameRecorder(DataSource.GetInterface<IManageFrameComputers>(DataSourceInterfaces.IManageFrameComputers.ToString()));
            return recorder;
        }

        public void Dispose()
        {
            Trunk.Dispose();
        }
    }

    /// <summary>
    /// A frame computer that keeps a copy of each frame it is handed, until disposed.
    /// </summary>
    internal sealed class FrameRecorder : IFrameComputer, IDisposable
    {
        private readonly IManageFrameComputers _computers;
        private IFrame _frame;

        public FrameRecorder(IManageFrameComputers computers)
        {
            _computers = computers;
            _computers.AddFrameComputer(this);
        }

        public List<(int[] Data, int Width, int Height, int Shift, DateTime Time)> Frames { get; } = new List<(int[], int, int, int, DateTime)>();

        public FrameComputingPriority ComputingPriority => FrameComputingPriority.Low;

        public void ReceiveFrame(IFrame frame) => _frame = frame;

        public void ComputeFrame()
        {
            lock (Frames)
                Frames.Add(((int[])_frame.Data.Clone(), _frame.Width, _frame.Height, _frame.NormalizedShift, DateTime.UtcNow));
        }

        public int Count
        {
            get { lock (Frames) return Frames.Count; }
        }

        /// <summary>
        /// A pixel of the last frame in raw counts (the data shifted back).
        /// </summary>
        public double Pixel(int x, int y)
        {
            lock (Frames)
            {
                var last = Frames[Frames.Count - 1];
                return last.Data[y * last.Width + x] / Math.Pow(2, last.Shift);
            }
        }

        public void Dispose() => _computers.RemoveFrameComputer(this);
    }
}
