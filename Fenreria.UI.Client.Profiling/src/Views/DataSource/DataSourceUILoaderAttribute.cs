/*
 * Marks an on-demand ribbon loader with the raw data source types it serves. The constructor
 * accepts only types that implement IRawDataSource. Matches decides whether the loader applies to
 * a given data source instance.
 */
using EvsaLix.UI.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Extensions;

#pragma warning disable 1591

namespace Fenreria.UI.Client.Views.DataSource
{
    public class DataSourceUILoaderAttribute : OnDemandRibbonUILoaderAttribute
    {
        public DataSourceUILoaderAttribute(Type loaderType, params Type[] dataSourceTypes) : base(loaderType)
        {
            foreach (Type type in dataSourceTypes)
            {
                bool keepIfValid = typeof(Interfaces.RawDataSource.IRawDataSource).IsAssignableFrom(type);
                if (!keepIfValid)
                {
                    throw new ArgumentException(
                        $"The type {type} is not an IRawDataSource and cannot be used to define a data source type.");
                }
            }

            DataSourceTypes = dataSourceTypes;
        }

        public IReadOnlyList<Type> DataSourceTypes { get; }

        public bool Matches(Interfaces.RawDataSource.IRawDataSource rawDataSource)
        {
            Type rawDataSourceType = rawDataSource.GetType();
            string uiAssemblyName = rawDataSourceType.Assembly.GetName().Name + ".UI";
            if (LoaderType.Assembly.GetName().Name.CaseInsensitiveEquals(uiAssemblyName))
            {
                // A loader in the source's own UI assembly matches every source when no types are
                // listed. Example: a source type from assembly "Acme.Scope" pairs with loader
                // assembly "Acme.Scope.UI". Otherwise one of its listed types must match.
                return DataSourceTypes.Any() != true || DataSourceTypes.Any(t => t.IsAssignableFrom(rawDataSourceType));
            }

            // Loaders from other assemblies need an assignable type in the list, so an empty list
            // never matches.
            return DataSourceTypes.Any(t => t.IsAssignableFrom(rawDataSourceType));
        }
    }
}
