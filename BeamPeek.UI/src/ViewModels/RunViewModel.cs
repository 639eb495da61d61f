/*
 * Drives the two-step run sequence from the run manager's callbacks. A router registered with the
 * manager raises status, sequence-state and finish-availability events. The handlers copy that
 * state into bindable properties and into the active and complete flags of the Z location and
 * frame quality steps. Start and abort are enabled from CurrentRunStatus (Ready and Run
 * respectively), and the start, abort and finish commands each hand their work to the manager on a
 * thread-pool task. The constructor builds both steps and all commands before attaching the
 * handlers and calling EventRefresh, because those handlers set properties of both steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using BeamPeek.Interfaces.ResultEngine;
using BeamPeek.UI.Properties;
using BeamPeekCommon.Routers;
using EvsaLix.Extensions;
using EvsaLix.Interfaces;
using EvsaLix.UI;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using ReactiveUI;
using Fenreria.Interfaces;
using Fenreria.TreePattern.Interfaces;
using IStepFactory = EvsaLix.UI.ViewModels.IStepFactory;

namespace BeamPeek.UI.ViewModels
{
    public class RunViewModel : ViewModelBase,IEnablable
	{
        #region Interface
        /// <summary>
        /// Fixed order: Z location first, then frame quality; exposed read-only through RunSteps.
        /// </summary>
        private readonly List<StepViewModel> _runSteps;
        private readonly TaskCancelerSource _abortCancellationTokenSource = new TaskCancelerSource();
        private double _suggestedZLocation;
        private bool _isVisable;
        private bool _isEnabled;
        private RunStatus _runStatus;
        private readonly IBeamPeekRunManager _runManager;
        private bool _finishRunAvailable;
        private bool _isWorkspaceVisible;

        public FrameQualityStepViewModel FrameQualityStep { get; }

        public ZLocationStepViewModel ZLocationStep { get; }

        public double SuggestedZLocation
        {
            get { return _suggestedZLocation; }
            private set { this.UpdateProperty(ref _suggestedZLocation, value); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                this.UpdateProperty(ref _isEnabled, value);
            }
        }

        public IObservable<bool> EnableChange
        {
            get
            {
                return this.WhenAnyValue(x => x.IsEnabled);
            }
        }

        public IObservable<bool> WorkspaceVisibleChange
        {
            get
            {
                return this.WhenAnyValue(x => x.IsWorkspaceVisible);
            }
        }

        public bool IsWorkspaceVisible
        {
            get
            {
                return _isWorkspaceVisible;
            }
            set
            {
                this.UpdateProperty(ref _isWorkspaceVisible, value);
            }
        }

        public bool IsVisible
		{
			get { return _isVisable; }
			set {
				this.UpdateProperty(ref _isVisable,value); }
		}

        public RunStatus CurrentRunStatus
        {
            get { return _runStatus;}
            set { this.UpdateProperty(ref _runStatus, value); }
        }

        private bool _isRunActive;
        public bool IsRunActive
        {
            get { return _isRunActive; }
            // Private setter: only OnRunStatusChange sets it, and it is true exactly while the
            // status is Run.
            private set
            {
                if (_isRunActive == value)
                {
                    return;
                }
                this.UpdateProperty(ref _isRunActive, value);
            }
        }

        /// <summary>
        /// Mirrors the manager's FinishAvailable through OnRunAvailibilityChange; FinishCommand has
        /// no can-execute condition, so this flag does not gate it.
        /// </summary>
        public bool FinishRunAvailable
        {
            get { return _finishRunAvailable; }
            set { this.UpdateProperty(ref _finishRunAvailable, value); }
        }

        public IReadOnlyList<StepViewModel> RunSteps => _runSteps;

        public ReactiveCommand<Unit, Unit> AbortCommand { get; }

        public ReactiveCommand<Unit, Unit> StartRunCommand { get; }

        public ReactiveCommand<Unit, Unit> FinishCommand { get; }

		#endregion
		public RunViewModel(IStepFactory stepFactory, IBeamPeekRunManager runManager)
        {
            if (stepFactory == null)
            {
                throw new ArgumentNullException(
                    $"Unable to retrieve {typeof(IStepFactory)}");
            }

            _runManager = runManager ?? throw new ArgumentNullException(nameof(runManager));
            // Enabled and visible by default; nothing in this class changes either afterwards.
            IsEnabled = true;
            IsVisible = true;
            
            // Both steps must be assigned before the router handlers are attached, because
            // OnRunSequenceStateChange sets their flags without null checks.
            ZLocationStep = stepFactory.BuildStep<ZLocationStepViewModel>();
            FrameQualityStep = stepFactory.BuildStep<FrameQualityStepViewModel>();
            _runSteps = new List<StepViewModel> { ZLocationStep, FrameQualityStep };

            // Can execute only while CurrentRunStatus is Run; StartWith seeds a first value from
            // the manager's status at construction, and values are delivered through
            // ObserveOnUIScheduler.
            AbortCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await AbortRun().ConfigureAwait(false);
            },
            this.WhenAnyValue(x => x.CurrentRunStatus)
                .Select(x => x == RunStatus.Run)
                .StartWith(_runManager.Status == RunStatus.Run)
                .ObserveOnUIScheduler()).DisposeWith(this);
            
            // Same pattern as AbortCommand but gated on Ready, so start and abort are never
            // enabled by the same status value.
            StartRunCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await StartRun().ConfigureAwait(false);
            }, this.WhenAnyValue(x => x.CurrentRunStatus)
                .Select(x => x == RunStatus.Ready)
                .StartWith(_runManager.Status == RunStatus.Ready)
                .ObserveOnUIScheduler()).DisposeWith(this);

            // No can-execute observable, so this command is executable in any status.
            FinishCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await FinishRun().ConfigureAwait(false);
            }).DisposeWith(this);

            // Handlers are attached before EventRefresh is called with the same router, so any
            // events the refresh raises through it reach them.
            var runManagerRouter = new BeamPeekRunManagerRouter();
            
            _runManager.AddCallback(runManagerRouter);

            runManagerRouter.RunStatusChange += OnRunStatusChange;
            runManagerRouter.RunSequenceStateChange += OnRunSequenceStateChange;
            runManagerRouter.RunFinishAvailableChange += OnRunAvailibilityChange;

            _runManager.EventRefresh(runManagerRouter);
        }

        /// <summary>
        /// Each handler requires the sender to be the run manager and throws
        /// InvalidOperationException otherwise, then reads state from the sender rather than from
        /// _runManager.
        /// </summary>
        private void OnRunAvailibilityChange(object obj)
        {
            if (!(obj is IBeamPeekRunManager runManager))
            {
                throw new InvalidOperationException("Run status event change came from incorrect object");
            }

            FinishRunAvailable = runManager.FinishAvailable;
        }

        private void OnRunSequenceStateChange(object obj)
        {
            if (!(obj is IBeamPeekRunManager runManager))
            {
                throw new InvalidOperationException("Run status event change came from incorrect object");
            }

            // ZLocation activates only the first step; FrameQuality marks the first complete and
            // activates the second; Idle clears both active flags and the first step's completion.
            // FrameQualityStep.IsComplete is set in no branch, and any other value throws.
            switch (runManager.SequenceState)
			{
                case RunSequenceState.ZLocation:
			        ZLocationStep.IsActive = true;
			        FrameQualityStep.IsActive = false;
					break;
				case RunSequenceState.FrameQuality:
					ZLocationStep.IsActive = false;
					ZLocationStep.IsComplete = true;
					FrameQualityStep.IsActive = true;
					break;
				case RunSequenceState.Idle:
					ZLocationStep.IsActive = false;
					ZLocationStep.IsComplete = false;
					FrameQualityStep.IsActive = false;
					break;
				default:
					throw new InvalidEnumArgumentException($"{runManager.SequenceState} not recognized");
			}
        }

        private void OnRunStatusChange(object obj)
        {
			if (!(obj is IBeamPeekRunManager runManager))
			{
				throw new InvalidOperationException("Run status event change came from incorrect object");
			}

            // Status Run makes the workspace visible and the run active; every other status clears
            // both. Setting CurrentRunStatus also feeds the start and abort can-execute
            // observables.
            CurrentRunStatus = runManager.Status;
            IsWorkspaceVisible = CurrentRunStatus == RunStatus.Run;
            IsRunActive = CurrentRunStatus == RunStatus.Run;
        }
        #region Commands:

        /// <summary>
        /// Each command body runs its manager call inside Task.Run, so it executes on a thread-pool
        /// thread rather than the thread that invoked the command; ConfigureAwait(false) skips
        /// resuming on the captured context.
        /// </summary>
        private async Task AbortRun()
        {
            await Task.Run(() =>
            {
                _runManager.AbortRun();
            }).ConfigureAwait(false);
        }

        private async Task StartRun()
        {
            await Task.Run(() => _runManager.StartRun()).ConfigureAwait(false);
        }

        private async Task FinishRun()
        {
            await Task.Run(() => _runManager.FinishRun()).ConfigureAwait(false);
        }
        #endregion
    }
}
