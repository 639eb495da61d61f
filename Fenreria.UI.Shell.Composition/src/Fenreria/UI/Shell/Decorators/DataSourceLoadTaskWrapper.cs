/*
 * Decorates an IDataSourceLoadTask so that a failing run is logged and reported to the user
 * instead of propagating. The task's type name is computed at most once through Lazy and labels
 * the start and finish traces and the log entry.
 */
using System;
using EvsaLix.Diagnostics;
using EvsaLix.UI;
using EvsaLix.UI.UserInput;
using Fenreria.UI.Client.Views.DataSource;

namespace Fenreria.UI.Shell.Decorators
{
    public sealed class DataSourceLoadTaskWrapper : IDataSourceLoadTask
    {
        private readonly IAppLogger _appLogger;
        private readonly IDialogHost _dialogHost;
        private readonly IDataSourceLoadTask _task;
        private readonly Lazy<string> _taskName;

        public DataSourceLoadTaskWrapper(IDataSourceLoadTask task, IAppLogger appLogger, IDialogHost dialogHost)
        {
            _task = task;
            _appLogger = appLogger;
            _dialogHost = dialogHost;
            _taskName = new Lazy<string>(() => _task.GetType().Name);
        }

        public void Run()
        {
            UITrace.Builder.Information(() => $"Starting {_taskName.Value} task");
            try
            {
                _task.Run();
            }
            catch (Exception error)
            {
                _appLogger.Error(error, "Run of {DataSourceTask} failed", _taskName.Value);
                // The message box is started without awaiting, so Run does not wait for the user;
                // no exception leaves Run, and the finish trace is written after both success and
                // failure.
                _dialogHost.MessageBox.ShowAsync(SPResource.UILoadFailureMessage).Forget();
            }
            UITrace.Builder.Information(() => $"Finished {_taskName.Value} task");
        }
    }
}
