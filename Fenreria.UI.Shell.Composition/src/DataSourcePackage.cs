/*
 * Builds a factory that creates data source view models and registers it in the composition graph.
 * Compose scans TypeFinder.DataSourceViewModelTypes for subclasses of DataSourceViewModel and maps
 * the model number of each ModelNumberAttribute to its type. GetViewModel later resolves the
 * mapped type for an IDSInfo's ModelNumber, or the graph's default DataSourceViewModel, and binds
 * the data source to it. Configure does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EvsaLix.Composition;
using Microsoft.Extensions.Configuration;
using Fenreria.Interfaces.DataSource;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.ViewModels;
using Fenreria.UI.Client.Views.DataSource;

namespace Fenreria.UI.Shell.Composition
{
    public class DataSourcePackage : ICompositionSource
    {
        public void Configure(CompositionGraph compositionGraph, IConfiguration configuration)
        {
        }

        public void Compose(CompositionGraph compositionGraph, IConfiguration configuration)
        {
            DataSourceViewModelFactory factory = new DataSourceViewModelFactory(compositionGraph);
            // IsSubclassOf is false for DataSourceViewModel itself, so the base type never gets a
            // model number mapping, and unrelated types are skipped.
            foreach (Type viewModelType in TypeFinder.DataSourceViewModelTypes.Where(t => t.IsSubclassOf(typeof(DataSourceViewModel))))
            {
                // A type can carry several attributes and is registered once per model number;
                // passing true also picks up attributes declared on base classes.
                IEnumerable<ModelNumberAttribute> modelNumberAttributes = viewModelType.GetCustomAttributes<ModelNumberAttribute>(true);
                foreach (ModelNumberAttribute modelNumberAttribute in modelNumberAttributes)
                {
                    factory.RegisterType(viewModelType, modelNumberAttribute);
                }
            }

            compositionGraph.RegisterInstance<IDataSourceViewModelFactory>(factory);
        }

        internal class DataSourceViewModelFactory : IDataSourceViewModelFactory
        {
            private readonly CompositionGraph _compositionGraph;
            private readonly Dictionary<string, Type> _customTypes = new Dictionary<string, Type>();

            public DataSourceViewModelFactory(CompositionGraph compositionGraph)
            {
                _compositionGraph = compositionGraph ?? throw new ArgumentNullException(nameof(compositionGraph));
            }

            public DataSourceViewModel GetViewModel(IDSInfo dsInfo)
            {
                DataSourceViewModel viewModel;
                // For example, if a type is registered for model number "A", a dsInfo with
                // ModelNumber "A" resolves that type, and any other model number falls back to the
                // default DataSourceViewModel registration.
                if (_customTypes.ContainsKey(dsInfo.ModelNumber))
                {
                    // The as cast yields null when the resolved object is not a
                    // DataSourceViewModel, and the check below turns that into a null result
                    // instead of an exception.
                    viewModel = _compositionGraph.GetInstance(_customTypes[dsInfo.ModelNumber]) as DataSourceViewModel;
                }
                else
                {
                    viewModel = _compositionGraph.GetInstance<DataSourceViewModel>();
                }

                if (viewModel == null)
                {
                    return null;
                }

                // SetDataSource runs only after resolution succeeds, so every view model returned
                // is already bound to dsInfo.
                viewModel.SetDataSource(dsInfo);
                return viewModel;
            }

            public void RegisterType(Type type, ModelNumberAttribute attribute)
            {
                RegisterCustomViewModel(attribute.ModelNumber, type);
            }

            /// <summary>
            /// A later registration for the same model number replaces the earlier one, so with
            /// duplicates the last type seen during the scan wins.
            /// </summary>
            private void RegisterCustomViewModel(string dataSourceName, Type type)
            {
                if (!_customTypes.ContainsKey(dataSourceName))
                {
                    _customTypes.Add(dataSourceName, type);
                }
                else
                {
                    _customTypes[dataSourceName] = type;
                }
            }
        }
    }
}
