using System;

namespace Fenreria.UI.Client.Views.DataSource
{
    /// <summary>
    /// Attribute used to identify which viewmodels are available to the DataSource view.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true )]
    public sealed class DataSourceViewModelAttribute : Attribute
    {
        public DataSourceViewModelAttribute(Type type)
        {
            Type = type;
        }

        /// <summary>
        /// The type to be used to filter view models
        /// </summary>
        public Type Type { get; }
    }
}
