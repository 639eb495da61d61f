/*
 * Carries a DataFlowStatus to the handlers of an asynchronous event.
 */
namespace EvsaLix.Profiling
{
    public class DataFlowStatusEventArgs : AsyncEventArgs
    {
        public DataFlowStatusEventArgs(DataFlowStatus status) => Status = status;

        public DataFlowStatus Status { get; }
    }
}
