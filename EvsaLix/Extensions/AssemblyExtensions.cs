using System.IO;
using System.Reflection;

namespace EvsaLix.Extensions
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// The folder the assembly was loaded from.
        /// </summary>
        public static string GetRunningDirectory(this Assembly assembly)
        {
            return Path.GetDirectoryName(assembly.Location);
        }
    }
}
