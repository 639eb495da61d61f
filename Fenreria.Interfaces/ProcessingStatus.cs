namespace Fenreria.Interfaces
{
    /// <summary>
    /// The outcome of one processing step on a frame, such as one auto-exposure step.
    /// </summary>
    public enum ProcessingStatus
    {
        /// <summary>Nothing needed changing.</summary>
        OK,

        /// <summary>A setting was changed, so the next frame differs.</summary>
        UPDATED,

        /// <summary>The step has finished for the frames that follow.</summary>
        Done
    }
}
