using System.Collections.Generic;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The pixel lines a calculation reads, over the data of the whole frame.
    /// </summary>
    public interface ILineCollection
    {
        int[] Data { get; }

        /// <summary>
        /// The row stride of <see cref="Data"/>.
        /// </summary>
        int FrameWidth { get; }

        Orientation Direction { get; set; }

        /// <summary>
        /// The lines in the current <see cref="Direction"/>.
        /// </summary>
        IList<ILineDef> Lines { get; }

        int LineCount { get; }
    }
}
