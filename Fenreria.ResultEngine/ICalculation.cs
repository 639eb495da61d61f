using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// A calculation as a result processor holds it (as one of its callbacks).
    /// </summary>
    public interface ICalculation : IServerChange
    {
        /// <summary>
        /// Hands over a new frame and the lines to read; the calculation is then not current.
        /// </summary>
        void ReceiveData(IFrame frame, ILineCollection lines);

        /// <summary>
        /// False after new data or a change that needs the results computed again.
        /// </summary>
        bool IsCurrent { get; }

        /// <summary>
        /// Computes the results; a calculation that fails, or whose dependencies are missing or
        /// dead, has its results cleared instead.
        /// </summary>
        void SafeCalculate();

        void ClearResultValues();
    }
}
