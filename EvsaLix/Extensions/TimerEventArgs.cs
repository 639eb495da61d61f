using System;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// Carries no data; a tick says only that the time came.
    /// </summary>
    public class TimerEventArgs : EventArgs
    {
    }
}
