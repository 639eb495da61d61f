using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SimpleInjector;

namespace EvsaLix.Composition
{
    /// <summary>
    /// The container a program is composed into. Its graph is built on demand: nothing is
    /// created (or verified) before it is first asked for, and a concrete class that was not
    /// registered is created transiently when asked for. Disposing it disposes the singletons it
    /// created.
    /// </summary>
    public class CompositionGraph : Container
    {
        private readonly HashSet<Type> _backgroundRunnerTypes = new HashSet<Type>();
        private readonly HashSet<Type> _composedSourceTypes = new HashSet<Type>();
        private readonly List<Wildcard> _sharedAssemblyMatchers = new List<Wildcard>();

        public CompositionGraph()
        {
            Options.EnableAutoVerification = false;
            Options.ResolveUnregisteredConcreteTypes = true;
        }

        /// <summary>
        /// Adds a background runner type; a type added before is not added again.
        /// </summary>
        internal bool AddBackgroundRunnerType(Type runnerType) => _backgroundRunnerTypes.Add(runnerType);

        /// <summary>
        /// Notes that a source of this type is composed; false when one was before, so a shell
        /// assembly does not compose it again.
        /// </summary>
        internal bool AddComposedSourceType(Type sourceType) => _composedSourceTypes.Add(sourceType);

        /// <summary>
        /// Assemblies whose names match are shared: a shell assembly asking for one gets the one
        /// already loaded, whatever version it was built against.
        /// </summary>
        internal void AddSharedAssemblyMatcher(Wildcard matcher)
        {
            if (_sharedAssemblyMatchers.Count == 0)
            {
                AppDomain.CurrentDomain.AssemblyResolve += ResolveSharedAssembly;
            }

            _sharedAssemblyMatchers.Add(matcher);
        }

        private Assembly ResolveSharedAssembly(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            if (!_sharedAssemblyMatchers.Any(m => m.IsMatch(name))) return null;
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _sharedAssemblyMatchers.Count > 0)
            {
                AppDomain.CurrentDomain.AssemblyResolve -= ResolveSharedAssembly;
            }

            base.Dispose(disposing);
        }
    }
}
