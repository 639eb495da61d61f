using System.Collections.Generic;
using EvsaLix.Application;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// The file dialog filters of a program's data files.
    /// </summary>
    public static class ApplicationInfoFileFilterExtensions
    {
        /// <summary>
        /// One filter with every extension the program opens as data.
        /// </summary>
        public static IReadOnlyList<FileFilter> GetAllDataFileFilters(this IApplicationInfo applicationInfo)
        {
            var info = applicationInfo.DataFileInfo;
            if (info == null || info.Extensions.Count == 0)
            {
                return new FileFilter[0];
            }

            return new[] { new FileFilter(info.Description, new List<string>(info.Extensions).ToArray()) };
        }

        /// <summary>
        /// One filter with the extension the program saves data with.
        /// </summary>
        public static IReadOnlyList<FileFilter> GetPrimaryDataFileFilters(this IApplicationInfo applicationInfo)
        {
            var info = applicationInfo.DataFileInfo;
            if (info?.PrimaryExtension == null)
            {
                return new FileFilter[0];
            }

            return new[] { new FileFilter(info.Description, info.PrimaryExtension) };
        }
    }
}
