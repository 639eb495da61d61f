/*
 * Keeps an ordered list of data source load task registrations, each paired with the
 * DataSourceLoadTaskAttribute that decides which raw data sources it applies to.
 * RegisterDataSourceTask builds an InstanceProducer against the composition graph. GetTasks
 * filters the list by the attribute's Matches and resolves one instance per matching entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Composition;
using SimpleInjector;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.UI.Client.Views.DataSource;

namespace Fenreria.UI.Shell.Composition
{
    internal class DataSourceTaskFactory : IDataSourceTaskFactory
    {
        private readonly CompositionGraph _compositionGraph;
        private readonly List<(DataSourceLoadTaskAttribute, InstanceProducer)> _dsTasks = new List<(DataSourceLoadTaskAttribute, InstanceProducer)>();

        public DataSourceTaskFactory(CompositionGraph compositionGraph)
        {
            _compositionGraph = compositionGraph ?? throw new ArgumentNullException(nameof(compositionGraph));
        }

        public IReadOnlyList<IDataSourceLoadTask> GetTasks(IRawDataSource rawDataSource)
        {
            // Results keep registration order, and the list is empty when nothing matches; under
            // the default transient lifestyle each call creates new task objects.
            return _dsTasks.Where(pair => pair.Item1.Matches(rawDataSource)).Select(p => (IDataSourceLoadTask)p.Item2.GetInstance()).ToList();
        }

        public void RegisterDataSourceTask(Type concreteType, DataSourceLoadTaskAttribute attribute, Lifestyle lifestyle = null)
        {
            if (lifestyle == null)
            {
                lifestyle = Lifestyle.Transient;
            }

            Registration registration = lifestyle.CreateRegistration(concreteType, _compositionGraph);
            var producer = new InstanceProducer(typeof(IDataSourceLoadTask), registration);
            _dsTasks.Add((attribute, producer));
        }
    }
}
