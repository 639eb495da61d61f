namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// When a frame computer computes: the members in declaration order, computers of one
    /// priority in the order they were added.
    /// </summary>
    public enum FrameComputingPriority
    {
        Immediate,
        Custom1,
        Custom2,
        High,
        Medium,
        Low
    }
}
