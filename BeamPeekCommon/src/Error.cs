using BeamPeek.Interfaces.Common;

namespace BeamPeekCommon
{
    /// <summary>
    /// Immutable pair of an error ID and its text; nothing outside this class can change either
    /// value once set.
    /// </summary>
    public class Error : IError
    {
        public Error(ErrorID err, string desc)
        {
            Err = err;
            Description = desc;
        }

        /// <summary>
        /// Raw Error ID (an integral index)
        /// </summary>
        public ErrorID Err { get; private set; }

        /// <summary>
        /// Human readable description of the Error
        /// </summary>
        public string Description { get; private set; }
    }
}
