namespace EvsaLix.UI.Docking
{
    /// <summary>
    /// Cleans a saved window layout before it is restored, and gives the layout used when none is
    /// saved or the user resets it.
    /// </summary>
    public interface IDockLayoutScrubber
    {
        string DefaultLayout { get; }

        string ScrubLayout(string layout);
    }
}
