namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// The kinds of file a program saves and opens.
    /// </summary>
    public enum PersistenceType
    {
        Setup,
        Profiling,
        Playback,
        Snapshot,
        DataFrame,
        BPData,
    }
}
