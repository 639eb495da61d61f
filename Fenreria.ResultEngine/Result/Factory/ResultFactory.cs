using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EvsaLix.Application;
using Fenreria.ResultEngine;

namespace Fenreria.Result.Factory
{
    /// <summary>
    /// Finds the calculations in the result libraries (assemblies named ResultsLib*, loaded or
    /// beside the program) and creates those the running application uses: a calculation marked
    /// with allowed applications only for those, one marked with disallowed applications not for
    /// those, each reading only its own attributes. A calculation without results is left out.
    /// </summary>
    public class ResultFactory : IResultFactory
    {
        private const string LibraryPrefix = "ResultsLib";

        /// <summary>
        /// Engines may be built on several threads at once; the libraries are loaded by one at a
        /// time (Mono aborts on concurrent loads of one assembly).
        /// </summary>
        private static readonly object LoadLock = new object();

        private readonly ApplicationTypes _application;

        public ResultFactory(IApplicationInfo applicationInfo)
        {
            _application = applicationInfo.ApplicationType;
        }

        public IList<Calculation> CreateCalculations()
        {
            var calculations = new List<Calculation>();
            foreach (var type in CalculationTypes().Where(IsAllowed))
            {
                var calculation = (Calculation)Activator.CreateInstance(type);
                if (calculation.Results.Count == 0)
                    continue;

                (calculation as IApplicationConfigurable)?.Configure(_application);
                calculations.Add(calculation);
            }

            return calculations;
        }

        private bool IsAllowed(Type type)
        {
            var allowed = type.GetCustomAttributes(typeof(AllowedApplicationsAttribute), false).Cast<AllowedApplicationsAttribute>().ToList();
            var disallowed = type.GetCustomAttributes(typeof(DisallowedApplicationsAttribute), false).Cast<DisallowedApplicationsAttribute>();
            return (allowed.Count == 0 || allowed.Any(a => a.Applications.Contains(_application)))
                && !disallowed.Any(d => d.Applications.Contains(_application));
        }

        private static IEnumerable<Type> CalculationTypes()
        {
            List<Assembly> libraries;
            lock (LoadLock)
            {
                libraries = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.StartsWith(LibraryPrefix)).ToList();
                foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, LibraryPrefix + "*.dll"))
                {
                    var name = AssemblyName.GetAssemblyName(file);
                    if (libraries.All(a => a.GetName().Name != name.Name))
                        libraries.Add(Assembly.Load(name));
                }
            }

            return libraries.OrderBy(a => a.GetName().Name).SelectMany(a => a.GetExportedTypes())
                .Where(t => t.IsClass && !t.IsAbstract && typeof(Calculation).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
        }
    }
}
