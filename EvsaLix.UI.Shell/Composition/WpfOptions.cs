/*
 * Collects two ordered lists that callers fill through the Add methods and the shell runner reads
 * once at start: application initializers run before the window is built, and window initializers
 * run once the window exists. A null entry is rejected when it is added.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Composition;

namespace EvsaLix.UI.Shell.Composition
{
    /// <summary>
    /// What prepares the WPF application and the shell window, run in the order added.
    /// </summary>
    public class WpfOptions
    {
        private readonly List<IWpfInitializer> _initializers = new List<IWpfInitializer>();
        private readonly List<IWpfWindowInitializer> _windowInitializers = new List<IWpfWindowInitializer>();

        /// <summary>
        /// A read-only view over the live list, so entries added later still appear.
        /// </summary>
        public IReadOnlyList<IWpfInitializer> Initializers => _initializers;

        public IReadOnlyList<IWpfWindowInitializer> WindowInitializers => _windowInitializers;

        public void AddInitializer(IWpfInitializer initializer)
        {
            _initializers.Add(initializer ?? throw new ArgumentNullException(nameof(initializer)));
        }

        public void AddWindowInitializer(IWpfWindowInitializer initializer)
        {
            _windowInitializers.Add(initializer ?? throw new ArgumentNullException(nameof(initializer)));
        }
    }
}
