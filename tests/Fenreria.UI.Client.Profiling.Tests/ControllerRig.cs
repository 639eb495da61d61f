/*
 * Builds a ProfilerCoreLogicTrunk and exposes the trunks nested in it. The data source and result
 * engine trunks come from the process trunk, and the raw data source trunk comes from the data
 * source trunk. Typed helpers fetch interfaces from each trunk by the enum key's name. The rig is
 * also the ITrunkFactory passed to the controllers, mapping each CoreLogicType to one of those
 * trunks. Tests connect through Connect before using camera interfaces, and Run then captures
 * frames through the controllers.
 */
using System;
using System.Linq;
using System.Threading;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Profiler;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Controllers;
using Xunit;

namespace Fenreria.UI.Client.Profiling.Tests
{
    /// <summary>
    /// The profiler trunk and the trunk factory the shell's composition (026
    /// TrunkDependencyConfigurator) builds over it: each core logic type looked up by the same
    /// keys, and the services handed to the controllers by the keys it registers them under.
    /// </summary>
    internal sealed class ControllerRig : IDisposable, ITrunkFactory
    {
        public ControllerRig()
        {
            // The texts are installed before the trunk is built.
            MonoTexts.Use();
            Trunk = new ProfilerCoreLogicTrunk();
        }

        public ProfilerCoreLogicTrunk Trunk { get; }

        /// <summary>
        /// These properties resolve the trunk again on every access. The raw data source trunk is
        /// therefore whichever one the connected source provides at that moment.
        /// </summary>
        public ISupportInterfaceX DataSourceTrunk => Trunk.GetInterface<ISupportInterfaceX>(DataSourceInterfaces.ISupportInterfaceX.ToString());

        public ISupportInterfaceX RawDataSourceTrunk => DataSourceTrunk.GetInterface<ISupportInterfaceX>(RawDataSourceInterfaces.ISupportInterfaceX.ToString());

        public ISupportInterfaceX ResultEngineTrunk => Trunk.GetInterface<ISupportInterfaceX>(ResultEngineInterfaces.RESULT_ENGINE.ToString());

        public ISupportInterfaceX LoggerTrunk => Trunk.GetInterface<ISupportInterfaceX>(LoggerInterfaces.ILoggerTrunk.ToString());

        /// <summary>
        /// key.ToString() gives the enum member's name, which is the string the trunk looks the
        /// interface up by.
        /// </summary>
        public T DS<T>(DataSourceInterfaces key) => DataSourceTrunk.GetInterface<T>(key.ToString());

        public T Raw<T>(RawDataSourceInterfaces key) => RawDataSourceTrunk.GetInterface<T>(key.ToString());

        public T Engine<T>(ResultEngineInterfaces key) => ResultEngineTrunk.GetInterface<T>(key.ToString());

        public T Log<T>(LoggerInterfaces key) => LoggerTrunk.GetInterface<T>(key.ToString());

        /// <summary>
        /// Each controller receives the rig itself as its trunk factory.
        /// </summary>
        public DataSourceController NewDataSourceController() =>
            new DataSourceController(DS<IDataSourceFinder>(DataSourceInterfaces.IDataSourceFinder), DS<ISourceSelectConnect>(DataSourceInterfaces.ISourceSelectConnect),
                DS<ISourceStartStop>(DataSourceInterfaces.ISourceStartStopTrunk), this);

        public FrameCaptureController NewFrameCaptureController() =>
            new FrameCaptureController(DS<IFrameBuffer>(DataSourceInterfaces.IFrameBufferTrunk), DS<IManageFrameComputers>(DataSourceInterfaces.IManageFrameComputers),
                DS<ICapture>(DataSourceInterfaces.ICaptureTrunk), this, DS<IConsumer>(DataSourceInterfaces.IHandleIncoming), DS<ISourceStartStop>(DataSourceInterfaces.ISourceStartStopTrunk));

        public PartitionsController NewPartitionsController() =>
            new PartitionsController(Engine<IPartitionManager>(ResultEngineInterfaces.IProcessPartitionManagerTrunkLabel), this);

        /// <summary>
        /// Lists the cameras and connects the software camera through the controller, with a
        /// still beam.
        /// </summary>
        public IDSInfo Connect(DataSourceController controller)
        {
            // Refreshing fills AvailableDataSources. Single then throws unless exactly one listed
            // source is a beam maker.
            controller.RefreshDataSources();
            var beamMaker = controller.AvailableDataSources.Single(ds => ds.IsBeamMaker());
            controller.ConnectToDataSource(beamMaker);
            // Noise is switched off only when the raw trunk implements INoise, so frames from the
            // software camera stay still.
            if (Raw<object>(RawDataSourceInterfaces.IRawDataSourceTrunk) is INoise noise)
                noise.NoiseType = NoiseDistribution.None;
            return beamMaker;
        }

        /// <summary>
        /// Captures count frames through the controllers and waits for the source to stop.
        /// </summary>
        public void Run(DataSourceController dataSource, FrameCaptureController capture, int count)
        {
            // The frame count is set before capture is enabled, so the source stops on its own
            // after count frames.
            capture.SetFrameCaptureCount(new EvsaLix.Extensions.ValueTypes.FrameCount(count));
            var stopped = new ManualResetEventSlim();
            // Any status other than Running counts as stopped.
            using (dataSource.CurrentDataSourceStatusChange.Subscribe(s =>
            {
                if (s != DataSourceStatus.Running)
                    stopped.Set();
            }))
            {
                // Resetting after subscribing discards a non-Running status delivered during the
                // subscription, if the observable sends one. Only a stop after EnableCapture then
                // releases the wait.
                stopped.Reset();
                dataSource.EnableCapture();
                Assert.True(stopped.Wait(TimeSpan.FromSeconds(20)), "the source did not stop");
            }
        }

        /// <summary>
        /// The three factory methods share Get and cast its result. A trunk that lacks the
        /// requested interface throws InvalidCastException here.
        /// </summary>
        public ICoreLogicTrunk GetTrunk(CoreLogicType coreLogicType) => (ICoreLogicTrunk)Get(coreLogicType);

        public ISupportGetInterfaceX GetSupportInterface(CoreLogicType coreLogicType) => (ISupportGetInterfaceX)Get(coreLogicType);

        public ISupportServerChange GetSupportServer(CoreLogicType coreLogicType) => (ISupportServerChange)Get(coreLogicType);

        /// <summary>
        /// As 026 registers them; with no camera the raw data source is null (026 hands a
        /// NoOpTrunk, which this project cannot reach).
        /// </summary>
        private object Get(CoreLogicType type)
        {
            switch (type)
            {
                case CoreLogicType.Process:
                    return Trunk;
                case CoreLogicType.Logger:
                    return LoggerTrunk;
                case CoreLogicType.DataSource:
                    return DataSourceTrunk;
                case CoreLogicType.RawDataSource:
                    return RawDataSourceTrunk;
                case CoreLogicType.ResultEngine:
                    return ResultEngineTrunk;
                case CoreLogicType.ResultTranslator:
                    // The result translator is taken from the process trunk, not from the result
                    // engine trunk.
                    return Trunk.GetInterface<ISupportInterfaceX>(ResultEngineInterfaces.ResultTranslatorTrunk.ToString());
                case CoreLogicType.PartitionManager:
                    // The partition manager is fetched from the result engine trunk under its
                    // label key, as a plain object.
                    return ResultEngineTrunk.GetInterface<object>(ResultEngineInterfaces.IProcessPartitionManagerTrunkLabel.ToString());
                case CoreLogicType.SourceSelect:
                    return DataSourceTrunk.GetInterface<ISupportInterfaceX>(DataSourceInterfaces.ISourceSelectConnect.ToString());
                default:
                    // An unmapped core logic type throws with the type's name.
                    throw new System.Collections.Generic.KeyNotFoundException(type.ToString());
            }
        }

        public void Dispose()
        {
            // Only the process trunk is disposed; every other trunk the rig hands out is reached
            // through it.
            Trunk.Dispose();
        }
    }
}
