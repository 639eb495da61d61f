/*
 * Assembly attribute, repeatable, that pairs a task type with the raw data source types it applies
 * to and decides whether it applies to a given source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EvsaLix.Extensions;
using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.UI.Client.Views.DataSource
{
   [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
   public class DataSourceLoadTaskAttribute : Attribute
   {
      public DataSourceLoadTaskAttribute(Type taskType, params Type[] dataSourceTypes)
      {
         foreach (var type in dataSourceTypes)
         {
            // Every listed type must implement IRawDataSource, otherwise construction throws.
            if (!typeof(IRawDataSource).IsAssignableFrom(type))
            {
               throw new InvalidEnumArgumentException($"The type {type} is not an IRawDataSource and cannot be used to define a data source type.");
            }
         }

         TaskType = taskType;
         DataSourceTypes = dataSourceTypes;
      }


      public Type TaskType { get; }

      public IReadOnlyList<Type> DataSourceTypes { get; }

      public bool Matches(IRawDataSource rawDataSource)
      {
         var rawDataSourceType = rawDataSource.GetType();
         var rawDataSourceAssemblyName = rawDataSourceType.Assembly.GetName().Name + ".UI";
         // A task from an assembly named like the source's assembly plus .UI, ignoring case,
         // always matches; for a source in assembly Foo, a task in foo.ui matches whatever types
         // are listed. Otherwise an empty type list matches any source.
         if (TaskType.Assembly.GetName().Name.CaseInsensitiveEquals(rawDataSourceAssemblyName))
         {
            return true;
         }
         if (!DataSourceTypes.Any())
         {
            return true;
         }
         return DataSourceTypes.Any(t => t.IsAssignableFrom(rawDataSourceType));
      }
   }
}
