namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// Sends frames to the display attached to it.
    /// </summary>
    public interface IBeamDisplayImageStreamer
    {
        void Attach(ITwoDimensionalBeamDisplay display);

        void Detach(ITwoDimensionalBeamDisplay display);

        /// <summary>
        /// The parameters of the current frame.
        /// </summary>
        BeamDisplayParameters GetBeamDisplayParameters();

        /// <summary>
        /// Sends the current frame again, e.g. to a display attached since.
        /// </summary>
        void ReStreamCurrentFrame();
    }
}
