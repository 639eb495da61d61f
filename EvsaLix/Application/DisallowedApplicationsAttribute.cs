using System;

namespace EvsaLix.Application
{
    /// <summary>
    /// A calculation marked with it is not created for the listed applications. Not inherited, like
    /// <see cref="AllowedApplicationsAttribute"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DisallowedApplicationsAttribute : Attribute
    {
        public DisallowedApplicationsAttribute(params ApplicationTypes[] applications)
        {
            Applications = applications;
        }

        public ApplicationTypes[] Applications { get; }
    }
}
