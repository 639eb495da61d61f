/*
 * Shows the state of the console service and offers install, uninstall, start and stop commands. A
 * ConsoleServiceWatcher, created and disposed with this view model, supplies status changes. Each
 * change updates Status and also drives whether each command can run. Each command runs its
 * ConsoleServiceHelper operation on a worker thread. Failures are logged and shown to the user in
 * a message box, so the commands themselves complete normally. The new state reaches the UI only
 * through the watcher, not through the command result.
 */
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Shared;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EvsaLix.UI.UserInput;

namespace Fenreria.UI.Client.ViewModels
{
    public class ConsoleServiceDiagnosticsViewModel : ViewModelBase
    {
        private ConsoleServiceStatus _status;

        public ConsoleServiceDiagnosticsViewModel()
        {
            ConsoleServiceWatcher watcher = new ConsoleServiceWatcher().DisposeWith(this);
            // Status is read once here and put in front of the live changes, so every subscription
            // made below starts from the state at construction time.
            IObservable<ConsoleServiceStatus> statuses = watcher.StatusChange.StartWith(watcher.Status);
            statuses.Subscribe(status => Status = status).DisposeWith(this);
            // Stop is possible only while the service is installed and running. Can-execute
            // changes pass through ObserveOnUIScheduler before the command sees them.
            StopCommand = ReactiveCommand.CreateFromTask(StopConsoleService, statuses.Select(s => s.IsServiceInstalled && s.IsServiceRunning).ObserveOnUIScheduler()).DisposeWith(this);
            // Start is possible only when the service is installed but not running.
            StartCommand = ReactiveCommand.CreateFromTask(StartConsoleService, statuses.Select(s => s.IsServiceInstalled && !s.IsServiceRunning).ObserveOnUIScheduler()).DisposeWith(this);
            // Install also needs a known ServicePath. With no path, neither Install nor Uninstall
            // can run.
            InstallCommand = ReactiveCommand.CreateFromTask(InstallConsoleService, statuses.Select(s => !s.IsServiceInstalled && s.ServicePath != null).ObserveOnUIScheduler()).DisposeWith(this);
            // Uninstall also needs a known ServicePath.
            UninstallCommand = ReactiveCommand.CreateFromTask(UninstallConsoleService, statuses.Select(s => s.IsServiceInstalled && s.ServicePath != null).ObserveOnUIScheduler()).DisposeWith(this);
        }

        public ReactiveCommand<Unit, Unit> UninstallCommand { get; }

        public ReactiveCommand<Unit, Unit> InstallCommand { get; }

        public ReactiveCommand<Unit, Unit> StartCommand { get; }

        public ReactiveCommand<Unit, Unit> StopCommand { get; }

        public ConsoleServiceStatus Status
        {
            get => _status;
            private set => UpdateProperty(ref _status, value);
        }

        private async Task InstallConsoleService()
        {
            try
            {
                // Task.Run keeps the helper's work off the calling thread. The same pattern is
                // used by all four commands.
                await Task.Run(ConsoleServiceHelper.InstallConsoleService);
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, "An error occurred while installing the console service");
                await UserInputProvider.MainDialogHost.MessageBox.ShowAsync("An error occurred while installing the console service.");
            }
        }

        private async Task StartConsoleService()
        {
            try
            {
                await Task.Run(ConsoleServiceHelper.StartConsoleService);
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, "An error occurred while starting the console service");
                await UserInputProvider.MainDialogHost.MessageBox.ShowAsync("An error occurred while starting the console service.");
            }
        }

        private async Task StopConsoleService()
        {
            try
            {
                await Task.Run(ConsoleServiceHelper.StopConsoleService);
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, "An error occurred while stopping the console service");
                await UserInputProvider.MainDialogHost.MessageBox.ShowAsync("An error occurred while stopping the console service.");
            }
        }

        private async Task UninstallConsoleService()
        {
            try
            {
                await Task.Run(ConsoleServiceHelper.UninstallConsoleService);
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, "An error occurred while uninstalling the console service");
                await UserInputProvider.MainDialogHost.MessageBox.ShowAsync("An error occurred while uninstalling the console service.");
            }
        }
    }
}
