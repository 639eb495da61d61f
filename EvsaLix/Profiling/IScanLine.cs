using System;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// A line of processed values with an aperture from Start to End (inclusive).
    /// </summary>
    public interface IScanLine : IDisposable
    {
        PixelPosition Start { get; }

        PixelPosition End { get; }

        IMetadataSettable Metadata { get; }

        IScanLine Borrow();

        Span<int> GetFullDataSpan();

        Span<int> GetAperturedDataSpan();
    }
}
