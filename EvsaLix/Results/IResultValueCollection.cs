using System.Collections.Generic;

namespace EvsaLix.Results
{
    /// <summary>
    /// The result values computed from one frame.
    /// </summary>
    public interface IResultValueCollection
    {
        /// <summary>
        /// The statistic values the collection holds (empty while no statistics are kept).
        /// </summary>
        IReadOnlyCollection<StatisticValueIdentifier> Statistics { get; }

        /// <summary>
        /// Gets the value under the identifier if there is one of type <typeparamref name="T"/>.
        /// </summary>
        bool TryGetValue<T>(ResultValueIdentifier identifier, out T value);
    }
}
