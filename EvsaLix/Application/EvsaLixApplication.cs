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
        /// no such assembly the type is <paramref name="unmarkedType"/> and the versions those of
        /// the entry assembly. The setup and data files are those of the type.
        /// </summary>
        public static IApplicationInfo FindApplicationInfo(ApplicationTypes unmarkedType = ApplicationTypes.Undefined)
        {
            var marked = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(IsMarked);
            var assembly = marked ?? Assembly.GetEntryAssembly() ?? typeof(EvsaLixApplication).Assembly;
            var version = assembly.GetName().Version;
            var fileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
            var applicationType = marked?.GetCustomAttribute<ApplicationTypeAttribute>().ApplicationType ?? unmarkedType;
            return new ApplicationInfo(
                applicationType,
                version,
                fileVersion == null ? version : Version.Parse(fileVersion),
                SetupFileOf(applicationType),
                DataFileOf(applicationType));
        }

        /// <summary>
        /// BeamPeek saves its runs as ".bpd" files; a program without its own files has none.
        /// </summary>
        /// <summary>
        /// An assembly whose attributes cannot be read (one naming a library this platform lacks,
        /// such as WPF's under Mono) is not the marked one.
        /// </summary>
        private static bool IsMarked(Assembly assembly)
        {
            try
            {
                return assembly.IsDefined(typeof(ApplicationTypeAttribute), false);
            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }
        }

        private static ApplicationFileInfo DataFileOf(ApplicationTypes applicationType)
        {
            switch (applicationType)
            {
                case ApplicationTypes.BeamPeek:
                    return new ApplicationFileInfo("BeamPeek Data", "bpd");
                case ApplicationTypes.BeamGage:
                    return new ApplicationFileInfo("Profiler Data", "pfd");
                default:
                    return new ApplicationFileInfo(null);
            }
        }

        private static ApplicationFileInfo SetupFileOf(ApplicationTypes applicationType)
        {
            switch (applicationType)
            {
                case ApplicationTypes.BeamPeek:
                    return new ApplicationFileInfo("BeamPeek Setup", "bpsetup");
                case ApplicationTypes.BeamGage:
                    return new ApplicationFileInfo("Profiler Setup", "pfsetup");
                default:
                    return new ApplicationFileInfo(null);
            }
        }

        [Serializable]
        private class ApplicationInfo : IApplicationInfo, IVersionInfo
        {
            public ApplicationInfo(ApplicationTypes applicationType, Version version, Version fileVersion, ApplicationFileInfo setupFileInfo, ApplicationFileInfo dataFileInfo)
            {
                (ApplicationType, Version, FileVersion) = (applicationType, version, fileVersion);
                (SetupFileInfo, DataFileInfo) = (setupFileInfo, dataFileInfo);
            }

            public ApplicationTypes ApplicationType { get; }

            public IVersionInfo VersionInfo => this;

            public Version Version { get; }

            public Version FileVersion { get; }

            public ApplicationFileInfo SetupFileInfo { get; }

            public ApplicationFileInfo DataFileInfo { get; }
        }
    }
}
