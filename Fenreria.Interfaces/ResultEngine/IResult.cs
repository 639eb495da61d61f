using EvsaLix.Results;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// One named result of a calculation. Setting Value or OValue notifies the callbacks
    /// (<see cref="IResultChange"/>), setting ISO or ISOReference too; EventRefresh sends the
    /// current value and ISO state.
    /// </summary>
    public interface IResult : ISupportServerChange
    {
        string Name { get; }

        ResultType ResultType { get; }

        double? Value { get; set; }

        /// <summary>
        /// A value that is not a number: a point, an array, a text, a line set.
        /// </summary>
        object OValue { get; set; }

        bool ISO { get; set; }

        string ISOReference { get; set; }

        string Group { get; set; }

        bool IsHidden { get; }

        /// <summary>
        /// Hidden results are not shown; they still are computed and can be read.
        /// </summary>
        void Hide();

        bool StatisticsSupported { get; set; }

        /// <summary>
        /// True once the calculation owning the result has been removed.
        /// </summary>
        bool IsDead { get; }

        double Min { get; set; }

        double Max { get; set; }

        bool PassFailEnabled { get; set; }

        /// <summary>
        /// Whether the value passed its limits; setting it notifies the callbacks.
        /// </summary>
        PassFail Passed { get; set; }
    }
}
