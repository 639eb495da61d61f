using System;
using System.IO;
using System.Linq;
using System.Threading;
using EvsaLix.UI.Configuration.Tests;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.ViewModels;
using Fenreria.UI.Shell.Composition;
using EvsaLix;
using EvsaLix.Composition;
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
            var gain = Math.Round((controller.GainRange.Min + controller.GainRange.Max) / 2, 1);
            Assert.NotEqual(gain, controller.Gain);

            viewModel.Gain = gain;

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
                controller.EnableLogging(new LogConfiguration(file, OverwriteMode.Append, true, Fenreria.Interfaces.Logger.LogType.SpatialCalibration));
                ProfilerGraph.WaitFor(() => viewModel.LoggingFile?.FilePath == file && viewModel.SelectedMode.Option == LoggingMode.Continuous, "the screen did not follow the log");

                viewModel.FrameCount = 7;
                viewModel.SelectedMode = viewModel.Modes.Single(m => m.Option == LoggingMode.Frames);

                ProfilerGraph.WaitFor(() => controller.Mode == LoggingMode.Frames && controller.FrameCount == 7, "the frame-count log did not start");
                Assert.Equal(file, controller.CurrentConfiguration.FileName);
                Assert.True(controller.CurrentConfiguration.EnableResultsLogging);
            }
            finally
            {
                viewModel.SelectedMode = viewModel.Modes.Single(m => m.Option == LoggingMode.Disabled);
                ProfilerGraph.WaitFor(() => controller.Mode == LoggingMode.Disabled, "logging did not stop");
                File.Delete(file);
            }
        }

        [Fact]
        public void StatisticsModeReachesTheEngine()
        {
            var controller = ProfilerGraph.Get<IStatisticsController>();
            var viewModel = ProfilerGraph.Get<StatisticsViewModel>();

            viewModel.SelectedMode = viewModel.Modes.Single(m => m.Option == StatisticMode.Continuous);
            ProfilerGraph.WaitFor(() => controller.CurrentMode == StatisticMode.Continuous, "continuous statistics were not set");

            viewModel.SelectedMode = viewModel.Modes.Single(m => m.Option == StatisticMode.Frames);
            ProfilerGraph.WaitFor(() => controller.CurrentMode == StatisticMode.Frames, "frame statistics were not set");
        }

        [Fact]
        public void SelectingAPartitionActivatesIt()
        {
            var controller = ProfilerGraph.Get<IPartitionsController>();
            var partition = controller.CreateNewPartition("Test partition " + Guid.NewGuid().ToString("N").Substring(0, 6));
            try
            {
                var viewModel = new PartitionViewModel(partition);
                Assert.False(viewModel.IsSelected);

                viewModel.IsSelected = true;

                ProfilerGraph.WaitFor(() => controller.ActivePartition?.Name == partition.Name, "the partition was not activated");
                Assert.True(viewModel.IsSelected);
            }
            finally
            {
                controller.ActivatePartition(controller.Partitions.First());
                controller.RemovePartition(partition);
            }
        }

        [Fact]
        public void StartUpConnectsWhenNoFileIsGiven()
        {
            var controller = ProfilerGraph.Get<IDataSourceController>();
            if (controller.CurrentDataSource != null)
            {
                controller.ConnectToDataSource(null);
            }

            Assert.Null(controller.CurrentDataSource);
            var runner = ProfilerGraph.Graph.GetAllInstances<IBackgroundRunner>().OfType<SetupLoadingBackgroundRunner>().Single();

            runner.StartAsync(new SilentProgress(), CancellationToken.None).GetAwaiter().GetResult();

            ProfilerGraph.WaitFor(() => controller.CurrentDataSource.IsBeamMaker(), "the software camera was not connected");
        }
    }

    [CollectionDefinition(Name, DisableParallelization = true)]
    public class ProfilerGraphCollection
    {
        public const string Name = "The profiler's graph";
    }
}
