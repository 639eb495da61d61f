using System.Collections.Generic;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.UI.UserInput;

namespace Fenreria.Profiler.UI
{
    /// <summary>
    /// Opens and saves the profiler's data files (frames with their setup), for data and for
    /// playback: any data format the application knows opens, the primary one is saved.
    /// </summary>
    public sealed class ProfilerDataFileOperationHandler : FileOperationHandler
    {
        private readonly IApplicationInfo _applicationInfo;

        public ProfilerDataFileOperationHandler(IUserInputProvider inputProvider, IAppSettings appSettings, IApplicationInfo applicationInfo)
            : base(inputProvider, appSettings)
        {
            _applicationInfo = applicationInfo ?? throw new System.ArgumentNullException(nameof(applicationInfo));
        }

        protected override IReadOnlyList<FileFilter> GetOpenFilters()
        {
            return _applicationInfo.GetAllDataFileFilters();
        }

        protected override IReadOnlyList<FileFilter> GetSaveFilters()
        {
            return _applicationInfo.GetPrimaryDataFileFilters();
        }
    }
}
