/*
 * Each test builds a BeamPeekUIRig, takes view models and services from its composition graph, and
 * drives them as the window would. It executes commands, sets properties, and lets the scripted
 * user answer dialogs. Work that completes on other threads is awaited by polling with WaitFor.
 * Beam puts a known simulated beam on the software camera, MeasurePoint takes one run point
 * through the z and frame quality steps, and Run strings five points into a finished run. The run,
 * save, results and report tests build on these helpers in that order. Disposing the rig aborts a
 * run left busy and disconnects the instrument.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.Common;
using BeamPeek.Interfaces.DataSource;
using BeamPeek.Interfaces.Hardware;
using BeamPeek.Interfaces.ResultEngine;
using BeamPeek.UI.Composition;
using BeamPeek.UI.Properties;
using BeamPeek.UI.ViewModels;
using EvsaLix;
using EvsaLix.Composition;
using EvsaLix.UI;
using EvsaLix.UI.Report;
using EvsaLix.UI.Views;
using EvsaLix.Results;
using Fenreria.UI.Client.Results;
using Fenreria.Interfaces.CausticSimulator;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace BeamPeek.UI.Tests
{
    /// <summary>
    /// The jobs of BeamPeek's window, through its view models as the composition builds them on the
    /// instrument simulator and the software camera.
    /// </summary>
    [Collection("BeamPeek trunk")]
    public class JobTests
    {
        private static IBeamPeekConnector Connector(BeamPeekUIRig rig) => rig.Get<IBeamPeekConnector>();

        /// <summary>
        /// Results live in the result engine trunk under a "Results." prefix, so Result(rig, "w02")
        /// reads Results.w02.
        /// </summary>
        private static Fenreria.Interfaces.ResultEngine.IResult Result(BeamPeekUIRig rig, string name) =>
            rig.FromTrunk<Fenreria.Interfaces.ResultEngine.IResult>("RESULT_ENGINE", "Results." + name);

        /// <summary>
        /// Every service BeamPeek's composition registers (the runners, shutdown handlers, window
        /// attachments and UI loaders among them) takes only what the graph holds, but for the
        /// shell window, which the WPF shell registers.
        /// </summary>
        [Fact]
        public void Every_service_the_program_registers_takes_what_the_graph_holds()
        {
            using (var rig = new BeamPeekUIRig())
            {
                // The IEnumerable registrations of the four collection services hold every runner,
                // shutdown handler, window attachment and UI loader the composition added.
                var collections = new[] { typeof(IBackgroundRunner), typeof(IShutdownHandler), typeof(IWindowAttachment), typeof(IUILoaderElement) }
                    .Select(t => rig.Graph.GetRegistration(typeof(IEnumerable<>).MakeGenericType(t)))
                    .ToList();
                // Building each collection's expression makes the graph record its elements as
                // relationships, which the query below reads.
                collections.ForEach(c => c.BuildExpression());

                // Instances are registered built; the rest the graph builds from their constructors.
                var missing = rig.Graph.GetCurrentRegistrations().Where(r => r.Registration.GetType().Name != "SingletonInstanceRegistration")
                    .Select(r => r.Registration.ImplementationType)
                    .Concat(collections.SelectMany(c => c.GetRelationships()).Select(r => r.Dependency.ImplementationType))
                    .Where(t => !t.IsInterface)
                    .Distinct()
                    .SelectMany(t => t.GetConstructors().Single().GetParameters(), (t, p) => (Type: t, Parameter: p.ParameterType))
                    .Where(d => rig.Graph.GetRegistration(d.Parameter) == null)
                    .Select(d => d.Type.Name + "(" + d.Parameter.Name + ")");

                // The query reads each concrete type's single public constructor, and Single()
                // fails the test if a type has more than one. Any parameter type with no
                // registration is listed as Type(Parameter). The only one expected is the shell
                // the finalizer takes, since the rig builds no shell window.
                Assert.Equal(new[] { "BeamPeekShellFinalizer(IShell)" }, missing);
            }
        }

        [Fact]
        public async Task The_devices_found_are_listed_and_the_one_chosen_is_connected()
        {
            using (var rig = new BeamPeekUIRig())
            {
                var devices = rig.Get<DeviceSelectionViewModel>();
                // The rig connects at start-up, so the device is disconnected first and the list
                // is then enumerated from scratch.
                Connector(rig).Disconnect();
                BeamPeekUIRig.WaitFor(() => !devices.IsConnected, "the disconnect");

                await devices.EnumerateCamerasCommand.Execute();
                // Assert.Single fails unless the simulator is the only device found.
                var simulator = Assert.Single(devices.AvailableDevices);
                await devices.ConnectCommand.Execute(simulator);

                BeamPeekUIRig.WaitFor(() => devices.IsConnected, "the connection");
                Assert.Equal(BeamPeekConnectionStatus.CONNECTED, devices.Status);
                // The connector reports the serial carried by the list item that was chosen.
                Assert.Equal(simulator.SerialNumber, Connector(rig).ConnectedDevice.SN);
            }
        }

        [Fact]
        public async Task An_alias_of_1_to_20_letters_or_digits_is_saved_to_the_device_and_another_refused()
        {
            using (var rig = new BeamPeekUIRig())
            {
                var devices = rig.Get<DeviceSelectionViewModel>();
                var device = rig.Get<IBPDevice>();

                // "Lab 2" fails because of its space. 21 letters fail on length, one over the
                // limit of 20.
                devices.AliasName = "Lab 2";
                Assert.False(devices.AliasIsValid);
                devices.AliasName = new string('A', 21);
                Assert.False(devices.AliasIsValid);

                // The scripted user answers the source info dialog with Save after setting the
                // alias to Lab2, so the alias is saved through the dialog and becomes the device's
                // ID.
                rig.User.Answer(SPResource.SourceInfo, SPResource.Save, () => devices.AliasName = "Lab2");
                await devices.ShowSourceInfoCommand.Execute();

                Assert.True(devices.AliasIsValid);
                Assert.Equal("Lab2", device.ID);
            }
        }

        [Fact]
        public void A_wavelength_out_of_range_is_moved_to_the_nearer_edge_with_an_alert()
        {
            using (var rig = new BeamPeekUIRig())
            {
                var settings = rig.Get<BasisWLSettingsViewModel>();
                var config = rig.Get<IWavelengthConfig>();
                // The wavelength goes to the instrument's power meter too, once it is selected.
                var meters = ((ISupportGetInterfaceX)rig.Get<Fenreria.Interfaces.DataSource.ISourceSelectConnect>().RawDataSourceTrunk)
                    .GetInterface<ISupportGetInterfaceX>("POWERMETER_TRUNK")
                    .GetInterface<Fenreria.Interfaces.PowerMeter.IPowerMeterSelectConnect>("POWERMETERSELECTCONNECT");
                // Both the enabled setting and the selected meter are awaited before the value is
                // set. The alert and the move checked below both arrive asynchronously.
                BeamPeekUIRig.WaitFor(() => settings.WavelengthEnabled && meters.SelectedPowerMeterInfo != null, "the wavelength setting");

                settings.Wavelength = 900;

                // 900 nm lies in the gap between 720 and 1000 nm, nearer its upper edge.
                BeamPeekUIRig.WaitFor(() => rig.User.Alerts.Count == 1, "the alert");
                BeamPeekUIRig.WaitFor(() => config.Wavelength == 1000 && settings.Wavelength == 1000, "the wavelength moved to 1000 nm");
            }
        }

        /// <summary>
        /// The simulated beam for a run (noise off, a centred beam), as the caustic simulator panel
        /// sets it.
        /// </summary>
        private static CausticSimulatorViewModel Beam(BeamPeekUIRig rig)
        {
            var panel = rig.Get<CausticSimulatorViewModel>();
            // The panel shows for the software camera and then puts its first settings on it.
            BeamPeekUIRig.WaitFor(() => panel.IsVisible && panel.WaistWidth == 70, "the caustic simulator panel");
            System.Threading.Thread.Sleep(300);
            // Noise is set to None, so the frames carry only the beam set below.
            panel.SelectedNoiseDistribution = panel.NoiseDistributions.First(n => n.Option == Fenreria.Interfaces.BeamMaker.NoiseDistribution.None);
            // The waist is 100 wide and lies at z 20. Run's points from 10 to 30 straddle it, so
            // the fit's z02 comes out near 20 and w02 near 100, as the results test checks.
            panel.WaistWidth = 100;
            panel.WaistLocation = 20;
            // One chained assignment puts both X and Y at 160.
            panel.XLocation = panel.YLocation = 160;
            panel.Intensity = 85;
            // The camera is shared through the data server: the exposure that gives the
            // simulator's intensity.
            rig.Get<Fenreria.Interfaces.DataSource.ISourceSelectConnect>().RawDataSourceTrunk
                .GetInterface<Fenreria.Interfaces.RawDataSource.Config.IEGB>("EGB").Exposure = 1;
            // The panel is returned so that MeasurePoint can move its z with each point.
            return panel;
        }

        /// <summary>
        /// One point of a run through the steps: the z accepted in the z step, a frame captured
        /// and accepted in the frame quality step.
        /// </summary>
        private static void MeasurePoint(BeamPeekUIRig rig, CausticSimulatorViewModel panel, double z)
        {
            var runManager = rig.Get<IBeamPeekRunManager>();
            var zStep = rig.Get<ZLocationStepViewModel>();
            var frameStep = rig.Get<FrameQualityStepViewModel>();
            BeamPeekUIRig.WaitFor(() => runManager.SequenceState == RunSequenceState.ZLocation, "the z step");
            // The simulator's z and the z step's z get the same value, so the captured frame shows
            // the beam at the z the point is recorded under.
            panel.ZLocation = z;
            zStep.ZLocation = z;
            zStep.AcceptZLocationCommand.Execute().Wait();
            var capture = rig.Get<IFrameCapture>();
            // A frame is accepted only after three conditions hold together: the run is in frame
            // quality, the capture has a frame, and the step reports one available.
            BeamPeekUIRig.WaitFor(() => runManager.SequenceState == RunSequenceState.FrameQuality && capture.Status == FrameCaptureStatus.AVAILABLE && frameStep.IsFrameAvailable, "a captured frame at " + z);
            frameStep.AcceptFrameCommand.Execute().Wait();
            // The next point does not start until this z is in the caustic data.
            BeamPeekUIRig.WaitFor(() => rig.Get<ICausticDataManager>().ZLocations.Contains(z), "the point at " + z);
        }

        /// <summary>
        /// A run of five points from z 10 to 30 mm, finished.
        /// </summary>
        private static void Run(BeamPeekUIRig rig, CausticSimulatorViewModel panel)
        {
            var runManager = rig.Get<IBeamPeekRunManager>();
            // The run is started on the manager directly, without the ribbon's checklist dialog.
            runManager.StartRun();
            foreach (var z in new double[] { 10, 15, 20, 25, 30 })
                MeasurePoint(rig, panel, z);
            // Finishing after five points gives the result, save and report tests the fit they
            // read.
            runManager.FinishRun();
        }

        [Fact]
        public void A_run_starts_after_the_checklist_and_is_aborted_or_finished_from_the_ribbon()
        {
            using (var rig = new BeamPeekUIRig())
            {
                var panel = Beam(rig);
                var ribbon = rig.Get<RunRibbonPanelViewModel>();
                var runManager = rig.Get<IBeamPeekRunManager>();

                // Cancel at the checklist leaves the run unstarted, so the status stays Ready.
                rig.User.Answer("Pre-Run Checklist", "Cancel");
                ribbon.StartRunCommand.Execute().Wait();
                Assert.Equal(RunStatus.Ready, runManager.Status);

                rig.User.Answer("Pre-Run Checklist", "Continue");
                // The command is subscribed to rather than waited on, so the test goes on while
                // the run starts.
                ribbon.StartRunCommand.Execute().Subscribe();
                BeamPeekUIRig.WaitFor(() => ribbon.AbortRunAvailable, "the run");
                // Aborting returns the manager to Ready, so the same ribbon can start the next
                // run.
                ribbon.AbortCommand.Execute().Wait();
                BeamPeekUIRig.WaitFor(() => runManager.Status == RunStatus.Ready, "the abort");

                // No new answer is scripted before this start; the Continue set above serves it as
                // well.
                ribbon.StartRunCommand.Execute().Subscribe();
                foreach (var z in new double[] { 10, 15, 20, 25, 30 })
                    MeasurePoint(rig, panel, z);
                BeamPeekUIRig.WaitFor(() => ribbon.FinishRunAvailable, "finishing");
                // Finish is offered only once the points are in. After it, all five z locations
                // remain in the caustic data.
                ribbon.FinishRunCommand.Execute().Wait();

                BeamPeekUIRig.WaitFor(() => runManager.Status == RunStatus.Finished, "the finish");
                Assert.Equal(5, rig.Get<ICausticDataManager>().ZLocations.Count);
            }
        }

        [Fact]
        public void The_z_step_offers_the_next_z_and_accepting_it_moves_the_run_to_frame_quality()
        {
            using (var rig = new BeamPeekUIRig())
            {
                Beam(rig);
                var runManager = rig.Get<IBeamPeekRunManager>();
                var zStep = rig.Get<ZLocationStepViewModel>();
                runManager.StartRun();
                BeamPeekUIRig.WaitFor(() => runManager.SequenceState == RunSequenceState.ZLocation, "the z step");
                // The suggestion the z step offers must equal the z generator's recommendation.
                Assert.Equal(rig.Get<IZGenerator>().ZRecomendation, zStep.SuggestedZLocation);

                zStep.ZLocation = 12.5;
                // 12.5 differs from the suggestion, and it is the value the run manager must keep
                // as the accepted z.
                zStep.AcceptZLocationCommand.Execute().Wait();

                BeamPeekUIRig.WaitFor(() => runManager.SequenceState == RunSequenceState.FrameQuality, "the frame quality step");
                Assert.Equal(12.5, runManager.AcceptedZLocation);
                // The run is aborted so it stops at frame quality instead of staying busy.
                runManager.AbortRun();
            }
        }

        /// <summary>
        /// Save and open as the backstage's data commands hand them on (the persistence view
        /// model's own commands run through WPF's dispatcher, which Mono lacks): the data file
        /// handler and the tracked BeamPeek persistence manager. Saved with the waist point
        /// selected, the run reopens with each point measured as saved and the same fit; connected
        /// again, the instrument's camera has the simulator panel's beam, and a new run fits.
        /// </summary>
        [Fact]
        public void A_run_saved_as_a_file_opens_again_with_its_points_and_fit()
        {
            using (var rig = new BeamPeekUIRig())
            {
                var panel = Beam(rig);
                var settings = rig.Get<BasisWLSettingsViewModel>();
                BeamPeekUIRig.WaitFor(() => settings.WavelengthEnabled, "the wavelength setting");
                settings.Wavelength = 1064;
                Run(rig, panel);
                var handler = rig.Get<EvsaLix.UI.UserInput.IFileOperationHandler>();
                var tracker = rig.Get<EvsaLix.UI.Configuration.IFileTracker>();
                var saveLoad = rig.Get<IBeamPeekSaveLoad>();
                var fit = new[] { "bpM2", "w02", "z02" };
                // ToList copies the points, so the comparison after reopening uses a list separate
                // from the one under BPRun.
                var points = ((List<CausticDataPoint>)Result(rig, "BPRun").OValue).ToList();
                var fitted = fit.Select(n => Result(rig, n).Value.Value).ToList();
                var file = rig.File("run." + rig.Get<EvsaLix.Application.IApplicationInfo>().DataFileInfo.PrimaryExtension);

                Assert.True(handler.SaveAs(tracker, file));
                Assert.True(File.Exists(file));
                // A successful save clears the unsaved-data flag.
                Assert.False(saveLoad.HasUnsavedData);

                saveLoad.DiscardUnsavedData();
                // Discarding empties the caustic data, so the points checked after Open can only
                // have come from the file.
                Assert.Empty(rig.Get<ICausticDataManager>().ZLocations);
                Assert.True(handler.Open(tracker, file));

                Assert.Equal(BPSaveLoadStatus.LoadingSucceeded, saveLoad.Status);
                var opened = (List<CausticDataPoint>)Result(rig, "BPRun").OValue;
                Assert.Equal(points.Select(p => p.ZLocation), opened.Select(p => p.ZLocation));
                // Z locations must match exactly, widths to 2 decimals, and fit values to 4
                // decimals.
                Assert.Equal(points.Select(p => Math.Round(p.BeamWidth, 2)), opened.Select(p => Math.Round(p.BeamWidth, 2)));
                Assert.Equal(fitted.Select(v => Math.Round(v, 4)), fit.Select(n => Math.Round(Result(rig, n).Value.Value, 4)));
                Assert.Contains(file, tracker.RecentFiles.RecentFiles);

                // An opened file is shown with no instrument; each time the user connects it
                // again, the camera keeps the noise the panel shows, and a run started then
                // reaches its fit.
                var devices = rig.Get<DeviceSelectionViewModel>();
                var source = rig.Get<Fenreria.Interfaces.DataSource.ISourceSelectConnect>();
                // Open and connect are repeated five times, and each time the camera's noise type
                // must equal the one the panel shows.
                for (var i = 0; i < 5; i++)
                {
                    Assert.True(handler.Open(tracker, file));
                    devices.EnumerateCamerasCommand.Execute().Wait();
                    devices.ConnectCommand.Execute(devices.AvailableDevices.Single()).Wait();
                    // Once the camera is connected again, the panel becomes visible with its waist
                    // of 100 restored.
                    BeamPeekUIRig.WaitFor(() => panel.IsVisible && panel.WaistWidth == 100, "the panel's settings restored");
                    System.Threading.Thread.Sleep(300);
                    Assert.Equal(panel.SelectedNoiseDistribution.Option, source.RawDataSourceTrunk
                        .GetInterface<Fenreria.Interfaces.BeamMaker.INoise>("BM_NOISE").NoiseType);
                }
                // The reopened data is discarded so that the new run starts with no points.
                saveLoad.DiscardUnsavedData();
                Run(rig, panel);
                Assert.Equal(5, rig.Get<ICausticDataManager>().ZLocations.Count);
                // Every fit value above 0 shows the new run reached its fit.
                Assert.All(fit, n => Assert.True(Result(rig, n).Value > 0));
            }
        }

        [Fact]
        public async Task Closing_with_unsaved_run_data_asks_and_Cancel_keeps_the_program_open()
        {
            using (var rig = new BeamPeekUIRig())
            {
                var panel = Beam(rig);
                Run(rig, panel);
                // The BeamPeek handler is picked out from all registered shutdown handlers.
                var handler = rig.Get<IEnumerable<IShutdownHandler>>().OfType<BeamPeekShutDownHandler>().Single();
                var closing = new ShutdownNotification(rig.Get<ApplicationArguments>(), ShutdownCause.WindowClosed);

                rig.User.Answer(Resources.UnsavedRunData, SPResource.Cancel);
                // Cancel on the unsaved data question cancels the shutdown. Discard lets it go on,
                // and handling it then disconnects the instrument.
                Assert.True(await handler.ShouldCancelShutdown(closing));

                rig.User.Answer(Resources.UnsavedRunData, Resources.Discard);
                Assert.False(await handler.ShouldCancelShutdown(closing));
                await handler.HandleShutdown(closing);
                Assert.Null(Connector(rig).ConnectedDevice);
            }
        }

        [Fact]
        public void The_caustic_simulator_panel_sets_the_beam_the_camera_frames_show()
        {
            using (var rig = new BeamPeekUIRig())
            {
                var panel = Beam(rig);
                var simulator = ((ISupportGetInterfaceX)rig.Trunk).GetInterface<ICausticSimulator>("CAUSTIC_SIMULATOR");

                panel.WaistWidth = 150;
                // Z 20 is the waist location Beam set, so the frames show the beam at its new
                // waist width of 150.
                panel.ZLocation = 20;

                Assert.Equal(150, simulator.W0);
                var width = rig.FromTrunk<Fenreria.Interfaces.ResultEngine.IResult>("RESULT_ENGINE", "Results.d4Sigma");
                // D4σ from the frames is awaited until it is within 10 of 150, which shows the
                // frames follow the panel.
                BeamPeekUIRig.WaitFor(() => width.Value.HasValue && Math.Abs(width.Value.Value - 150) < 10, "a frame of the wider beam");
            }
        }

        [Fact]
        public void The_results_panel_is_given_BeamPeeks_results_by_group_and_rank()
        {
            using (var rig = new BeamPeekUIRig())
            {
                var results = rig.Get<IResultsProvider>().GetAllResultInfo();

                // Cast fails unless every result is a GroupedResultDefinition, and the equal
                // counts confirm none was dropped.
                var grouped = results.Cast<GroupedResultDefinition>().ToList();
                Assert.Equal(results.Count, grouped.Count);
                // Distinct keeps first-seen order, so this checks both which groups appear and
                // their order in the list.
                Assert.Equal(new[] { "Frame (Quantitative)", "laser", "Hardware" }, grouped.Select(r => r.Group).Distinct());
                // The first six results all belong to the frame group: the three widths, then z
                // location and the two alignments.
                Assert.Equal(new[] { "d4Sigma", "percentOfPeak", "smallestAperture865", "zlocation", "XAlignment", "YAlignment" },
                    grouped.Take(6).Select(r => r.Identifier.Name));
                Assert.Equal(new[] { "w02", "z02", "powerDensityWaist", "bpM2", "theta02", "rayleigh", "bpp", "bpk", "BeamTotal" },
                    grouped.Where(r => r.Group == "laser").Select(r => r.Identifier.Name));
                Assert.Equal(new[] { "OpticalAxisX", "OpticalAxisY", "FocalPlaneOffset" },
                    grouped.Where(r => r.Group == "Hardware").Select(r => r.Identifier.Name));
            }
        }

        [Fact]
        public void The_results_panel_shows_the_groups_in_order_with_only_the_width_of_the_current_basis()
        {
            using (var rig = new BeamPeekUIRig())
            {
                var panel = rig.Get<ResultsViewModel>();

                Assert.Equal(new[] { "Frame (Quantitative)", "laser", "Hardware" }, panel.Groups.Select(g => g.GroupName));
                var widths = new[] { "d4Sigma", "percentOfPeak", "smallestAperture865" };
                var frame = panel.Groups[0];
                Assert.Equal(widths, frame.AllResults.Take(3).Select(r => r.Identifier.ResultIdentifier.Name));
                // A result counts as shown when it is both enabled and visible. Exactly one of the
                // three widths is shown, the one for the current basis.
                var shown = frame.AllResults.Where(r => r.IsEnabled && r.IsVisible).Select(r => r.Identifier.ResultIdentifier.Name).ToList();
                Assert.Single(shown.Intersect(widths));
                Assert.Contains("zlocation", shown);
                // The three widths come first and only one is shown, so shown[0] is that width,
                // and it cannot be toggled off.
                Assert.False(frame.AllResults.Single(r => r.Identifier.ResultIdentifier.Name == shown[0]).AllowToggle);
            }
        }

        /// <summary>
        /// After a run the panel shows each result in its unit: widths in µm by the camera's pixel
        /// pitch (D4σ of the waist point selected), z locations and the Rayleigh length in mm, the
        /// divergence as an angle and the power density per cm².
        /// </summary>
        [Fact]
        public void After_a_run_the_results_panel_shows_each_result_in_its_unit()
        {
            using (var rig = new BeamPeekUIRig())
            {
                var panel = Beam(rig);
                var results = rig.Get<ResultsViewModel>();
                Run(rig, panel);

                var shown = results.Groups.SelectMany(g => g.AllResults).ToDictionary(r => r.Identifier.ResultIdentifier.Name);
                // The fit is awaited until z02 reads within 0.1 of 20, the waist location Beam
                // set. Values are shown as text, so they are parsed.
                BeamPeekUIRig.WaitFor(() => double.TryParse(shown["z02"].Value.Value, out var z02) && Math.Abs(z02 - 20) < 0.1, "the fit");
                var names = new[] { "d4Sigma", "zlocation", "w02", "z02", "rayleigh", "theta02", "powerDensityWaist", "bpp" };
                Assert.Equal(new[] { "µm", "mm", "µm", "mm", "mm", "°", "J/cm²", "mm·mrad" }, names.Select(n => shown[n].Units));
                // Precision 0 compares whole numbers, so D4σ and w02 must both round to the waist
                // width of 100. zlocation must be 20 to three decimals.
                Assert.Equal(100, double.Parse(shown["d4Sigma"].Value.Value), 0);
                Assert.Equal(20, double.Parse(shown["zlocation"].Value.Value), 3);
                Assert.Equal(100, double.Parse(shown["w02"].Value.Value), 0);
            }
        }

        /// <summary>
        /// The report's data as BeamPeekReportGenerator gathers it (the generator itself renders
        /// the displays with WPF, which Mono lacks): the laser results of a finished run, the
        /// wavelength, serial number, basis and the instrument's offsets, with an image; the
        /// report writes it to a PDF.
        /// </summary>
        [Fact]
        public void The_report_gathers_the_run_and_instrument_data_into_a_PDF()
        {
            using (var rig = new BeamPeekUIRig())
            {
                var panel = Beam(rig);
                Run(rig, panel);
                var device = rig.Get<IBPDevice>();
                var results = rig.Get<IResultsProvider>();
                // Each laser result is looked up by name; a missing result or value gives a null
                // value instead of failing.
                var laser = results.GetAllResultInfo().Cast<GroupedResultDefinition>().Where(r => r.Group == "laser")
                    .Select(r => new ReportResultsInfo(r.Identifier.Name, rig.FromTrunk<Fenreria.Interfaces.ResultEngine.IResult>("RESULT_ENGINE", "Results." + r.Identifier.Name)?.Value?.ToString(), string.Empty, r.IsoReference != null, null, null, null, null))
                    .ToList();
                // The frame list is left empty, and the frame count is the number of z locations,
                // five after Run. An empty 70 by 80 bitmap is given as the fit graphic.
                var data = new BeamPeekReportData(new List<ReportResultsInfo>(), laser, string.Empty, rig.Get<IWavelengthConfig>().Wavelength,
                    rig.Get<ICausticDataManager>().ZLocations.Count, Connector(rig).ConnectedDevice.SN, device.ID,
                    rig.Get<IBeamwidthBasisConfig>().BeamwidthBasis.ToString(), device.FocalPlaneOffset, device.XOffset, device.YOffset)
                {
                    CausticFitGraphic = new Bitmap(70, 80)
                };
                var report = new BeamPeekReport { DataSource = new List<BeamPeekReportData> { data } };
                // Both subreports get their data before the export.
                report.LaserSubreport.ReportSource = new ResultsSubreport("Laser", data.LaserInfo);
                report.FrameSubreport.ReportSource = new ResultsSubreport("Frame", data.FrameInfo);
                var file = rig.File("report.pdf");

                report.ExportToPdf(file);

                Assert.Equal(5, data.FrameCountValue);
                Assert.Contains(laser, r => r.Name == "bpM2" && r.Value != null);
                // The PDF is opened with PdfSharp in import mode and must have at least one page.
                using (var pdf = PdfSharp.Pdf.IO.PdfReader.Open(file, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                    Assert.True(pdf.PageCount >= 1);
            }
        }
    }
}
