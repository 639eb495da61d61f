using Microsoft.Extensions.Configuration;

namespace EvsaLix.Composition
{
    /// <summary>
    /// A part of a program's composition. When the host is built, every source is configured
    /// first, then every source composes its registrations into the graph, both in the order the
    /// sources were added.
    /// </summary>
    public interface ICompositionSource
    {
        void Configure(CompositionGraph compositionGraph, IConfiguration configuration);

        void Compose(CompositionGraph compositionGraph, IConfiguration configuration);
    }
}
