using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Extensions;
using EvsaLix.UI.Shell;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// Loads, while the program runs, the loaders named by <typeparamref name="TAttribute"/>
    /// attributes on the loaded assemblies whose attribute the builder includes (e.g. those of
    /// the data source just connected), and unloads them again: what they built is removed and
    /// they are disposed. Loads and unloads run one at a time.
    /// </summary>
    public abstract class OnDemandUIBuilder<TAttribute> : IOnDemandUIBuilder
        where TAttribute : OnDemandRibbonUILoaderAttribute
    {
        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);
        private readonly List<OnDemandUILoader> _loaders = new List<OnDemandUILoader>();
        private RibbonUIBuilder _ribbon;

        public void AttachToRibbon(IRibbonUIBuilder ribbonUIBuilder)
        {
            _ribbon = ribbonUIBuilder as RibbonUIBuilder ?? throw new ArgumentException("The builder is not the shell's ribbon builder.", nameof(ribbonUIBuilder));
        }

        /// <summary>
        /// Whether the loader the attribute names is to be loaded now.
        /// </summary>
        protected virtual bool IncludeLoader(TAttribute attribute) => true;

        /// <summary>
        /// Called after each load, with the loaded loaders in place.
        /// </summary>
        protected virtual void AfterLoad()
        {
        }

        /// <summary>
        /// Pre-loads, then loads, each included loader (in the order of the assemblies and their
        /// attributes); nothing happens before the shell has attached its ribbon.
        /// </summary>
        protected async Task Load()
        {
            if (_ribbon == null) return;
            await _gate.WaitAsync().ConfigureAwait(false);
            try
            {
                var loaded = new List<OnDemandUILoader>();
                foreach (var attribute in FindAttributes().Where(IncludeLoader))
                {
                    var loader = (IUILoaderElement)_ribbon.BuildInstance(attribute.LoaderType);
                    loaded.Add(new OnDemandUILoader(loader, _ribbon.CreateScope()));
                }

                foreach (var loader in loaded)
                {
                    await loader.Loader.PreLoad(loader.Scope).ConfigureAwait(false);
                }

                foreach (var loader in loaded)
                {
                    await loader.Loader.Load(loader.Scope).ConfigureAwait(false);
                    lock (_loaders)
                    {
                        _loaders.Add(loader);
                    }
                }
            }
            finally
            {
                _gate.Release();
            }

            AfterLoad();
        }

        /// <summary>
        /// Removes what the loaded loaders built and disposes them.
        /// </summary>
        protected async Task Unload()
        {
            await _gate.WaitAsync().ConfigureAwait(false);
            try
            {
                OnDemandUILoader[] loaders;
                lock (_loaders)
                {
                    loaders = _loaders.ToArray();
                    _loaders.Clear();
                }

                foreach (var loader in loaders.AsEnumerable().Reverse())
                {
                    await loader.Scope.RemoveBuiltAsync().ConfigureAwait(false);
                    await loader.Loader.TryDisposeAsync().ConfigureAwait(false);
                }
            }
            finally
            {
                _gate.Release();
            }
        }

        protected async Task WithEachLoader(Func<OnDemandUILoader, Task> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            OnDemandUILoader[] loaders;
            lock (_loaders)
            {
                loaders = _loaders.ToArray();
            }

            foreach (var loader in loaders)
            {
                await action(loader).ConfigureAwait(false);
            }
        }

        private static IEnumerable<TAttribute> FindAttributes()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => a.GetCustomAttributes(typeof(TAttribute), false).Cast<TAttribute>());
        }
    }
}
