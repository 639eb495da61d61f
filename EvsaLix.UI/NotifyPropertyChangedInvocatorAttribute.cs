using System;

namespace EvsaLix.UI
{
    /// <summary>
    /// Marks the method that raises PropertyChanged, for code analysis; it has no effect at run
    /// time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
