using System;
using System.Linq;
using System.Reflection;

namespace EvsaLix.Application
{
    public static class EvsaLixApplication
    {
        /// <summary>
        /// The program whose assembly carries an ApplicationTypeAttribute among those loaded, its
        /// version that assembly's version and its file version the assembly's file version; with
        /// no such assembly the type is Undefined and the versions those of the entry assembly.
        /// </summary>
        public static IApplicationInfo FindApplicationInfo()
        {
            var marked = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.IsDefined(typeof(ApplicationTypeAttribute), false));
            var assembly = marked ?? Assembly.GetEntryAssembly() ?? typeof(EvsaLixApplication).Assembly;
            var version = assembly.GetName().Version;
            var fileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
            return new ApplicationInfo(
                marked?.GetCustomAttribute<ApplicationTypeAttribute>().ApplicationType ?? ApplicationTypes.Undefined,
                version,
                fileVersion == null ? version : Version.Parse(fileVersion));
        }

        [Serializable]
        private class ApplicationInfo : IApplicationInfo, IVersionInfo
        {
            public ApplicationInfo(ApplicationTypes applicationType, Version version, Version fileVersion)
            {
                (ApplicationType, Version, FileVersion) = (applicationType, version, fileVersion);
            }

            public ApplicationTypes ApplicationType { get; }

            public IVersionInfo VersionInfo => this;

            public Version Version { get; }

            public Version FileVersion { get; }
        }
    }
}
