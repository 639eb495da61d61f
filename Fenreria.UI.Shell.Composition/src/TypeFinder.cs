/*
 * Finds UI assemblies next to the running assembly and collects the types that their
 * assembly-level attributes declare as data-source view models and data-source load tasks. Each
 * list is built lazily: the first read of either public list forces the assembly scan, which loads
 * matching DLL files from disk, and then attributes are read from the filtered set of loaded
 * assemblies. Results are cached for the process lifetime, so assemblies loaded after the first
 * access are not seen. Lazy's default mode lets each list build only once, even with concurrent
 * callers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using EvsaLix.Extensions;
using Fenreria.UI.Client.Views.DataSource;

namespace Fenreria.UI.Shell.Composition
{
	internal static class TypeFinder
	{
		private static readonly Lazy<IReadOnlyList<Type>> InternalDataSourceViewModelTypes;
		private static readonly Lazy<IReadOnlyList<EvsaLix.UI.Shell.Composition.AttributeTypePair<DataSourceLoadTaskAttribute>>> InternalDataSourceLoadTaskTypes;
		private static readonly Lazy<IReadOnlyList<Assembly>> InternalExternalUIAssemblies;

		static TypeFinder()
		{
			InternalExternalUIAssemblies = new Lazy<IReadOnlyList<Assembly>>(GetUIAssemblies);

			// An assembly whose attributes cannot be read adds nothing to the list through
			// ReadAttributes, rather than failing the whole list.
			InternalDataSourceViewModelTypes = new Lazy<IReadOnlyList<Type>>(() => ExternalUIAssemblies
				.SelectMany(assembly => assembly
					.ReadAttributes<DataSourceViewModelAttribute>()
					.Select(attribute => attribute.Type))
				.ToList());

			InternalDataSourceLoadTaskTypes = new Lazy<IReadOnlyList<EvsaLix.UI.Shell.Composition.AttributeTypePair<DataSourceLoadTaskAttribute>>>(() => ExternalUIAssemblies
				.SelectMany(assembly => assembly
					.ReadAttributes<DataSourceLoadTaskAttribute>()
					.Select(a => new EvsaLix.UI.Shell.Composition.AttributeTypePair<DataSourceLoadTaskAttribute>(a, a.TaskType)))
				.ToList());
		}

		private static IReadOnlyList<Assembly> ExternalUIAssemblies
		{
			get
			{
				return InternalExternalUIAssemblies.Value;
			}
		}

		public static IReadOnlyList<Type> DataSourceViewModelTypes
		{
			get
			{
				return InternalDataSourceViewModelTypes.Value;
			}
		}
		public static IReadOnlyList<EvsaLix.UI.Shell.Composition.AttributeTypePair<DataSourceLoadTaskAttribute>> DataSourceLoadTaskTypes
		{
			get
			{
				return InternalDataSourceLoadTaskTypes.Value;
			}
		}

		/// <summary>
		/// Loads all of the UI assemblies into the current context
		/// </summary>
		private static IReadOnlyList<Assembly> GetUIAssemblies()
		{
			// Load external control assemblies
			var currentAssembly = Assembly.GetExecutingAssembly();

			var path = currentAssembly.GetRunningDirectory();
			// Loading these files here is what makes them appear in GetAssemblies below; the
			// search covers only this directory, not subdirectories.
			var files = Directory.GetFiles((string)path, "*.UI*.dll");

			foreach (var file in files)
			{
				Debug.WriteLine($"Loading {file}");
				Assembly.LoadFrom(file);
			}

			var entryAssembly = Assembly.GetEntryAssembly();

			// Filtering is by assembly name, not file name: a file such as Foo.UIExtras.dll
			// matches the file pattern and is loaded, but is kept only if its assembly name ends
			// in UI or UI.Shared. The entry assembly is kept regardless, and assemblies already
			// loaded from elsewhere pass if their names match.
			var retValue = AppDomain.CurrentDomain
				.GetAssemblies()
				.Where(
					a => a == entryAssembly
					     || a.GetName().Name.EndsWith("UI")
					     || a.GetName().Name.EndsWith("UI.Shared"))
				.ToList();

			return retValue;
		}

		/// <summary>
		/// The assembly's attributes of this type; none when its attributes cannot be read (an
		/// attribute whose assembly is missing, e.g. WPF's under Mono).
		/// </summary>
		private static IEnumerable<T> ReadAttributes<T>(this Assembly assembly) where T : Attribute
		{
			try
			{
				// ToList forces the read inside the try, so a FileNotFoundException is caught here
				// instead of surfacing later during enumeration.
				return assembly.GetCustomAttributes<T>().ToList();
			}
			catch (FileNotFoundException)
			{
				return Enumerable.Empty<T>();
			}
		}
	}
}
