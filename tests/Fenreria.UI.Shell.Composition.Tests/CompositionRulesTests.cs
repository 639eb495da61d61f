/*
 * Checks the profiler program's composed graph built by ProfilerGraph: that it can make each
 * controller, view model and builder the program uses, that it registers the expected shutdown
 * handlers, window attachment and views loader, and that it keeps a single setup tracker. Other
 * tests check that TypeFinder and the data source view model factory work with the connected
 * software camera, that the data source task factory matches tasks to a source's type, and that
 * the trunk factory looks trunks up by CoreLogicType. The tests join ProfilerGraphCollection, so
 * xUnit does not run them in parallel with the other tests that use the same static graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLix.UI.Charts;
using EvsaLix.UI.Controllers;
using EvsaLix.UI.Configuration;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Profiler;
using Fenreria.Profiler.UI;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Configuration;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.ViewModels;
using Fenreria.UI.Client.Views.DataSource;
using Fenreria.UI.Shell.Composition;
using SimpleInjector;
using Xunit;

namespace Fenreria.UI.Shell.Composition.Tests
{
    /// <summary>
    /// The rules of 026's composition as the profiler program joins it.
    /// </summary>
    [Collection(ProfilerGraphCollection.Name)]
    public class CompositionRulesTests
    {
        [Fact]
        public void TheGraphMakesTheControllersAndViewModels()
        {
            var graph = ProfilerGraph.Graph;
            // Every type listed must resolve to a non-null instance from the graph.
            foreach (var type in new[]
                     {
                         typeof(IDataSourceController), typeof(IFrameCaptureController), typeof(IFrameProcessingController),
                         typeof(ILoggingController), typeof(IPartitionsController), typeof(IStatisticsController),
                         typeof(IUltracalController), typeof(ILicensingController), typeof(IChartsController),
                         typeof(IStartupSetupLoader), typeof(ISetupTracker), typeof(IPersistenceFactory),
                         typeof(FrameBufferViewModel), typeof(StatisticsViewModel), typeof(ProcessingViewModel),
                         typeof(UltracalViewModel), typeof(LoggingViewModel), typeof(DataPersistenceViewModel), typeof(DataPlaybackViewModel),
                         typeof(SetupPersistenceViewModel), typeof(FrameExportOptionsViewModel), typeof(LicensingViewModel),
                         typeof(DataSourceUIBuilder), typeof(Fenreria.UI.Client.Views.PowerMeter.PowerMeterUIBuilder),
                         typeof(IDataSourceTaskFactory), typeof(IDataSourceViewModelFactory), typeof(IPowerMeterController),
                         typeof(Fenreria.UI.Client.PositionalStability.IPositionalStabilityDataFileBuilder),
                         typeof(Fenreria.UI.Client.Charts.ProfilerChartsViewModel),
                         typeof(BeamWidthBasesViewModel), typeof(PartitionsViewModel),
                     })
            {
                Assert.NotNull(graph.GetInstance(type));
            }

            // Shutdown handlers, window attachments and UI loaders are registered as collections,
            // so each check only asks that the expected kind is among them.
            Assert.Contains(graph.GetAllInstances<EvsaLix.UI.IShutdownHandler>(), h => h is SetupSaveShutdownHandler);
            Assert.Contains(graph.GetAllInstances<EvsaLix.UI.IShutdownHandler>(), h => h is DataSourceStopShutdownHandler);
            Assert.Contains(graph.GetAllInstances<EvsaLix.UI.Views.IWindowAttachment>(), a => a is DataSourceCaptionWindowAttachment);
            Assert.Contains(graph.GetAllInstances<EvsaLix.UI.Views.IUILoaderElement>(), l => l is Fenreria.Profiler.UI.Loaders.ProfilerViewsLoader);

            // One setup tracker, whether asked for by its interface or its class.
            Assert.Same(graph.GetInstance<ISetupTracker>(), graph.GetInstance<ProfilerSetupTracker>());
        }

        [Fact]
        public void TypeFinderFindsTheAttributedViewModelsAndTheFactoryMakesThem()
        {
            // The program's assembly ("...UI") carries the attribute.
            Assert.Contains(typeof(BeamMakerDataSourceViewModel), TypeFinder.DataSourceViewModelTypes);

            // ConnectBeamMaker returns the connected source's info, and the view model the factory
            // makes must hold that same object as its DataSourceInfo.
            var beamMaker = ProfilerGraph.ConnectBeamMaker();
            var tile = ProfilerGraph.Get<IDataSourceViewModelFactory>().GetViewModel(beamMaker);

            Assert.IsType<BeamMakerDataSourceViewModel>(tile);
            Assert.Same(beamMaker, tile.DataSourceInfo);
        }

        [Fact]
        public void TheTaskFactoryHandsOutTheTasksMatchingASource()
        {
            ProfilerGraph.ConnectBeamMaker();
            var camera = ProfilerGraph.Get<ITrunkFactory>().GetTrunk(CoreLogicType.RawDataSource).GetInterface<IRawDataSource>(RawDataSourceInterfaces.RawDataSource.ToString());
            // A new, empty CompositionGraph keeps this factory apart from the program's own
            // registrations, so only the two tasks registered below exist.
            var graph = new EvsaLix.Composition.CompositionGraph();
            var factory = new DataSourceTaskFactory(graph);
            // CameraTask is tied to the camera's runtime type and OtherTask to OtherSource, which
            // no object here is, so GetTasks(camera) must give only CameraTask.
            factory.RegisterDataSourceTask(typeof(CameraTask), new DataSourceLoadTaskAttribute(typeof(CameraTask), camera.GetType()));
            factory.RegisterDataSourceTask(typeof(OtherTask), new DataSourceLoadTaskAttribute(typeof(OtherTask), typeof(OtherSource)));

            var tasks = factory.GetTasks(camera);

            Assert.IsType<CameraTask>(Assert.Single(tasks));
            // Each call to GetTasks makes new task instances.
            Assert.NotSame(tasks[0], factory.GetTasks(camera)[0]);
        }

        [Fact]
        public void TrunkFactoryHandsOutTheRegisteredTrunks()
        {
            var trunks = ProfilerGraph.Get<ITrunkFactory>();
            var root = ProfilerGraph.Get<ICoreLogicTrunk>();

            Assert.IsType<ProfilerCoreLogicTrunk>(root);
            // The Main trunk is the root itself, and the DataSource support interface is the
            // root's ISupportInterfaceX.
            Assert.Same(root, trunks.GetTrunk(CoreLogicType.Main));
            Assert.Same(root.GetInterface<ISupportInterfaceX>(Fenreria.Interfaces.DataSource.DataSourceInterfaces.ISupportInterfaceX.ToString()),
                trunks.GetSupportInterface(CoreLogicType.DataSource));
            Assert.NotNull(trunks.GetTrunk(CoreLogicType.ResultEngine));
            // A trunk factory over an empty graph throws KeyNotFoundException when asked for Main.
            Assert.Throws<KeyNotFoundException>(() => new TrunkFactory(new EvsaLix.Composition.CompositionGraph()).GetTrunk(CoreLogicType.Main));
        }

        /// <summary>
        /// The tasks do nothing; only their types matter to the factory.
        /// </summary>
        private sealed class CameraTask : IDataSourceLoadTask
        {
            public void Run()
            {
            }
        }

        private sealed class OtherTask : IDataSourceLoadTask
        {
            public void Run()
            {
            }
        }

        /// <summary>
        /// A kind of camera no source is.
        /// </summary>
        public abstract class OtherSource : IRawDataSource
        {
            /// <summary>
            /// Every member is abstract because the class is never instantiated; only its type is
            /// used as a match that the camera fails.
            /// </summary>
            public abstract bool IsOnline { get; }

            public abstract Fenreria.Interfaces.DataSource.IDSInfo DataSourceInfo { get; }

            public abstract IRawFrame CurrentFrameFormat { get; }

            public abstract double Gamma { get; set; }

            public abstract void AddCustomFrameFormat(IRawFrame frameFormat);

            public abstract void SetFrameFormatByName(string name);

            public abstract int[] GrabFrame();

            public abstract bool AddCallback(IServerChange callback);

            public abstract bool RemoveCallback(IServerChange callback);

            public abstract void EventRefresh(IServerChange callback);
        }
    }
}
