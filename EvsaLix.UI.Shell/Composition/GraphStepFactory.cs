using System;
using EvsaLix.Composition;
using EvsaLix.UI.ViewModels;

namespace EvsaLix.UI.Shell.Composition
{
    /// <summary>
    /// Makes wizard steps from the composition graph, with the lifestyle each was registered
    /// with.
    /// </summary>
    internal sealed class GraphStepFactory : IStepFactory
    {
        private readonly CompositionGraph _graph;

        public GraphStepFactory(CompositionGraph graph)
        {
            _graph = graph ?? throw new ArgumentNullException(nameof(graph));
        }

        public T BuildStep<T>() where T : StepViewModel
        {
            return _graph.GetInstance<T>();
        }
    }
}
