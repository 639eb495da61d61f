/*
 * Exposes one toggle that starts or stops data capture and works out whether the toggle is
 * enabled. Two routers feed it. Source status events refresh IsEnabled, IsConnected and
 * IsCapturing, while run manager status events refresh IsEnabled only. IsEnabled combines both
 * sources, so it is true only when the source status is not Invalid and no run is in progress.
 */
using BeamPeek.Interfaces.ResultEngine;
using BeamPeekCommon.Routers;
using EvsaLix.UI;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using BeamPeek.UI.Properties;

namespace BeamPeek.UI.ViewModels
{
    public class StartStopViewModel : ViewModelBase
	{
        #region Interface
        private bool _isCapturing;
        private ISourceStartStop _startStop;
        private IBeamPeekRunManager _runManager;
        private bool _isEnabled;
        private bool _isConnected;

        public ReactiveCommand<Unit, Unit> ToggleCaptureCommand { get; private set; }
        public StartStopViewModel(ISourceStartStop sourceStartStop, IBeamPeekRunManager runManager)
        {
            _startStop = sourceStartStop ?? throw new ArgumentNullException(nameof(sourceStartStop));
            _runManager = runManager ?? throw new ArgumentNullException(nameof(runManager));

            var _sourceStartStopRouter = new SourceStartStopChangeRouter();

            // A failed registration throws, so the view model is never constructed without source
            // events.
            var registrationResult = sourceStartStop.AddCallback(_sourceStartStopRouter);
            if(!registrationResult)
            {
                throw new InvalidOperationException(nameof(StartStopViewModel) +
                    " unable to add callback to ISourceStartStop");
            }

            // The handler is attached before EventRefresh, so any events the refresh raises reach
            // it.
            _sourceStartStopRouter.SourceStatusChange += DataSourceStatusChanged;

            sourceStartStop.EventRefresh(_sourceStartStopRouter);

            // No can-execute condition is given; ToggleCapture picks the direction from the live
            // source status at the moment it runs.
            ToggleCaptureCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await ToggleCapture().ConfigureAwait(false);
            });

            var _runManagerRouter = new BeamPeekRunManagerRouter();
            _runManagerRouter.RunStatusChange += RunStatusChanged;

            registrationResult = runManager.AddCallback(_runManagerRouter);
            if (!registrationResult)
            {
                throw new InvalidOperationException(nameof(StartStopViewModel) +
                   " unable to add callback to " + nameof(IBeamPeekRunManager));
            }

            runManager.EventRefresh(_runManagerRouter);
        }


        /// <summary>
        /// A sender other than the run manager throws, whereas DataSourceStatusChanged silently
        /// ignores a wrong sender.
        /// </summary>
        private void RunStatusChanged(object sender)
        {
            var runMgr = sender as IBeamPeekRunManager;
            if(runMgr == null)
            {
                throw new InvalidOperationException("Expected this event from the run manager");
            }
            UpdateIsEnabled();
        }

        private void DataSourceStatusChanged(object sender)
        {
            // The sender only validates the event; all three properties are computed from the
            // stored _startStop, and IsCapturing is true only in the Capture status.
            var startStop = sender as ISourceStartStop;
            if (startStop == null)
            {
                return;
            }

            UpdateIsEnabled();
            UpdateIsConnected();

            IsCapturing = _startStop.Status == DataSourceStatus.Capture;
        }



        /// <summary>
        /// Example: a Capture source with run status Ready gives true; an Invalid source or a Run
        /// status gives false.
        /// </summary>
        private void UpdateIsEnabled()
        {
            IsEnabled = _startStop.Status != DataSourceStatus.Invalid && _runManager.Status != RunStatus.Run;
        }
        private void UpdateIsConnected()
        {
            // Connected means any status other than Invalid, including the case where IsEnabled is
            // false because a run is active.
            IsConnected = _startStop.Status != DataSourceStatus.Invalid;
        }

        public bool IsCapturing {

            get { return _isCapturing; }
            private set { this.UpdateProperty(ref _isCapturing, value); }
        }

        public bool IsEnabled {

            get { return _isEnabled; }
            private set
            {
                this.UpdateProperty(ref _isEnabled, value);
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                this.UpdateProperty(ref _isConnected, value);
            }
        }

        #endregion

        /// <summary>
        /// Capture stops the source; every other status, Invalid included, calls Start. Both calls
        /// run on a thread-pool task.
        /// </summary>
        private async Task ToggleCapture()
        {
            if (_startStop.Status == DataSourceStatus.Capture)
            {
                await Task.Run(() => _startStop.Stop()).ConfigureAwait(false);
            }
            else
            {
                await Task.Run(() => _startStop.Start()).ConfigureAwait(false);
            }
        }
    }
}
