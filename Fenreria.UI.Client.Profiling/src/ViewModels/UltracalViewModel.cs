using EvsaLix;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using Fenreria.UI.Client.Controllers;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Fenreria.UI.Client.ViewModels
{
    /// <summary>
    /// View model for the ultracal screen; the command can run only while no ultracal is in
    /// process, and Progress is non-null only while one runs.
    /// </summary>
    public class UltracalViewModel : ViewModelBase
    {
        #region Fields

        // The progress from the ultracalController.
        private Progress _progress;

        #endregion

        #region Constructors

        public UltracalViewModel(IUltracalController ultracalController)
        {
            // A null controller is rejected here so the hooks below never see it.
            if (ultracalController == null)
            {
                throw new ArgumentNullException(nameof(ultracalController));
            }

            HookUltracalController(ultracalController);
        }

        #endregion

        #region Properties

        public ReactiveCommand<Unit, Unit> PerformUltracalCommand { get; private set; }

        public Progress Progress
        {
            get { return _progress; }
            private set { UpdateProperty(ref _progress, value); }
        }

        #endregion

        #region Methods

        private void HookUltracalController(IUltracalController ultracalController)
        {
            // Observe whether an ultracal is in process, starting with the current state.
            var ultracalStatus = ultracalController.UltracalInProcessChange.StartWith(ultracalController.IsUltracalInProcess);

            // Set the Ultracal command and all of it's dependnencies.
            var isNotUltracaling = ultracalStatus.Select(v => !v);
            // The can-execute stream is moved to the UI scheduler because the controller may raise
            // its change events on another thread.
            PerformUltracalCommand = ReactiveCommand.CreateFromTask(_ => PerformUltracal(ultracalController), isNotUltracaling.ObserveOnUIScheduler())
                .DisposeWith(this);

            // Update the progress whenever the ultracal progress or status changes; there is no progress while not ultracaling.
            var isUltracalingAndProgress = ultracalController.UltracalProgressChange.StartWith(ultracalController.UltracalProgress)
                .CombineLatest(ultracalStatus, (progress, isUltracaling) => isUltracaling ? progress : null);
            // Progress is set from whichever thread the controller raises on; the subscription
            // lives as long as this view model.
            isUltracalingAndProgress.Subscribe(p => Progress = p)
                .DisposeWith(this);
        }

        /// <summary>
        /// Toggles the ultracal off the UI thread, then completes only once the controller reports
        /// it is no longer in process.
        /// </summary>
        private async Task PerformUltracal(IUltracalController ultracalController)
        {
            // Start ultracaling on another thread so that it doesn't block the observable update.
            await Task.Run(() => ultracalController.ToggleUltracal());

            var tcs = new TaskCompletionSource<bool>();
            // StartWith the current state so an ultracal that already finished during
            // ToggleUltracal still completes the task instead of waiting forever.
            using (ultracalController.UltracalInProcessChange.StartWith(ultracalController.IsUltracalInProcess)
                .Subscribe(ultracalInProgress => 
                {
                    // Only the transition to not-in-process ends the wait; a true value is
                    // ignored.
                    if (!ultracalInProgress)
                    {
                        // Set the result of the task if the ultracal is complete.
                        tcs.TrySetResult(true);
                    }
                }))
            {
                // Wait for ultracal to complete.
                await tcs.Task;
            }
        }

        #endregion
    }
}
