/*
 * The states of a data flow: stopped, starting or started.
 */
namespace EvsaLix.Profiling
{
    public enum DataFlowStatus
    {
        Stopped,
        Starting,
        Started,
    }
}
