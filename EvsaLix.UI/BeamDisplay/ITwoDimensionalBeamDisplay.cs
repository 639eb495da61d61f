namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// A display that draws the frames an image streamer sends it; StreamToDisplay may be called
    /// from any thread.
    /// </summary>
    public interface ITwoDimensionalBeamDisplay
    {
        void StreamToDisplay(BeamDisplayParameters parameters);
    }
}
