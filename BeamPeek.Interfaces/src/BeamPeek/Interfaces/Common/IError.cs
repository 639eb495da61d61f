/*
 * Pairs an ErrorID with a free-text description, the form in which IErrorLog returns logged
 * errors.
 */
namespace BeamPeek.Interfaces.Common {
    public interface IError {
        ErrorID Err { get; }

        string Description { get; }
    }
}
