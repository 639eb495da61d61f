using System;

namespace EvsaLix.Interfaces
{
    /// <summary>
    /// Something that can be switched on and off, and tells when it is.
    /// </summary>
    public interface IEnablable
    {
        bool IsEnabled { get; set; }

        IObservable<bool> EnableChange { get; }
    }
}
