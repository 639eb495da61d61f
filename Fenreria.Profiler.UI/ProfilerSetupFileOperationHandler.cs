/*
 * Gives the base file handler a single filter built once from the application's setup file
 * description and extensions. The same list is returned for the open dialog and the save dialog.
 */
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.UI.UserInput;

namespace Fenreria.Profiler.UI
{
    /// <summary>
    /// Opens and saves the profiler's setup files.
    /// </summary>
    public sealed class ProfilerSetupFileOperationHandler : FileOperationHandler
    {
        private readonly IReadOnlyList<FileFilter> _filters;

        public ProfilerSetupFileOperationHandler(IUserInputProvider inputProvider, IAppSettings appSettings, IApplicationInfo applicationInfo)
            : base(inputProvider, appSettings)
        {
            if (applicationInfo == null)
            {
                throw new System.ArgumentNullException(nameof(applicationInfo));
            }

            // ToArray copies the extensions into an array when the handler is constructed, so the
            // filter keeps the extensions as they were then.
            _filters = new[] { new FileFilter(applicationInfo.SetupFileInfo.Description, applicationInfo.SetupFileInfo.Extensions.ToArray()) };
        }

        protected override IReadOnlyList<FileFilter> GetOpenFilters()
        {
            return _filters;
        }

        protected override IReadOnlyList<FileFilter> GetSaveFilters()
        {
            return _filters;
        }
    }
}
