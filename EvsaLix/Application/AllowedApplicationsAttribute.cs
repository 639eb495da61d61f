using System;

namespace EvsaLix.Application
{
    /// <summary>
    /// A calculation marked with it is created only for the listed applications. Not inherited: a
    /// derived calculation carries only its own application attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class AllowedApplicationsAttribute : Attribute
    {
        public AllowedApplicationsAttribute(params ApplicationTypes[] applications)
        {
            Applications = applications;
        }

        public ApplicationTypes[] Applications { get; }
    }
}
