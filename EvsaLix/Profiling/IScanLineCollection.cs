/*
 * A read-only list of scan lines with metadata, borrowed and disposed as a whole.
 */
using System;
using System.Collections.Generic;

namespace EvsaLix.Profiling
{
    public interface IScanLineCollection : IReadOnlyList<IScanLine>, IDisposable
    {
        IMetadataProvider Metadata { get; }

        IScanLineCollection Borrow();
    }
}
