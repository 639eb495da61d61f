using System;

namespace EvsaLix.Application
{
    /// <summary>
    /// Marks the assembly of a program with the program's type, for FindApplicationInfo.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ApplicationTypeAttribute : Attribute
    {
        public ApplicationTypeAttribute(ApplicationTypes applicationType)
        {
            ApplicationType = applicationType;
        }

        public ApplicationTypes ApplicationType { get; }
    }
}
