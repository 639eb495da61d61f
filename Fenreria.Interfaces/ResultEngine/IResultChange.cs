using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The change callback of an <see cref="IResult"/>.
    /// </summary>
    public interface IResultChange : IServerChange
    {
        void ResultChange(double? value);

        void OResultChange(object value);

        void IsoChange(object sender);

        /// <summary>
        /// The sender is the result; its Passed changed.
        /// </summary>
        void PassedChange(object sender);
    }
}
