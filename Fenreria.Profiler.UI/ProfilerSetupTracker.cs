using EvsaLix.Diagnostics;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.UI.Client.Configuration;

namespace Fenreria.Profiler.UI
{
    /// <summary>
    /// The profiler's setup tracker: the user is asked whether to save a changed setup on
    /// closing, and with no recent setup the one the setup options name is loaded (none if unset).
    /// </summary>
    public sealed class ProfilerSetupTracker : SetupTracker
    {
        private readonly SetupOptions _setupOptions;

        public ProfilerSetupTracker(ISetupPersistenceManager setupManager,
                                    IPersisterSelector persisterSelector,
                                    IUserInputProvider userInputProvider,
                                    IAppLogger appLogger,
                                    IStateBroadcaster stateBroadcaster,
                                    SetupOptions setupOptions)
            : base(setupManager, persisterSelector, userInputProvider, appLogger, stateBroadcaster)
        {
            _setupOptions = setupOptions;
        }

        public override bool AutoSave => false;

        protected override string GetDefaultPath()
        {
            return _setupOptions?.DefaultSetupPath?.Path;
        }
    }
}
