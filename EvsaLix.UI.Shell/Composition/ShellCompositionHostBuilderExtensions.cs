using System;
using EvsaLix.Composition;
using EvsaLix.UI.Shell.DevExpress;
using EvsaLix.UI.Shell.UserInput;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.ViewModels.Ribbon;
using EvsaLix.UI.Views;
using SimpleInjector;

namespace EvsaLix.UI.Shell.Composition
{
    public static class ShellCompositionHostBuilderExtensions
    {
        private const string HostNameKey = "HostName";
        private const string OptionsKeyPrefix = "Options:";

        /// <summary>
        /// Makes the ribbon shell the program's window (the host's <see cref="IShellRunner"/>),
        /// with its <see cref="IShell"/>, dialog host and user input, and gives every view model the
        /// graph makes the shell's user input.
        /// </summary>
        public static ICompositionHostBuilder UseDevExpressRibbonShell(this ICompositionHostBuilder hostBuilder, Action<ThemeOptions> configureTheme = null, Action<WpfOptions> configureWpf = null)
        {
            if (hostBuilder == null) throw new ArgumentNullException(nameof(hostBuilder));
            var themeOptions = new ThemeOptions();
            configureTheme?.Invoke(themeOptions);
            var wpfOptions = new WpfOptions();
            configureWpf?.Invoke(wpfOptions);
            hostBuilder.Properties.TryGetValue(HostNameKey, out var hostName);

            return hostBuilder.Compose((graph, _) =>
            {
                graph.RegisterInstance(themeOptions);
                graph.RegisterInstance(wpfOptions);
                graph.RegisterInstance(new ShellName(hostName as string));
                graph.RegisterSingleton<DialogHostViewModel>();
                graph.RegisterSingleton<IDialogHost>(() => graph.GetInstance<DialogHostViewModel>());
                graph.RegisterSingleton<IUserInputProvider, ShellUserInputProvider>();
                graph.RegisterSingleton<RibbonHostViewModel>();
                graph.RegisterSingleton<WindowViewModel>();
                graph.RegisterSingleton<RibbonShell>();
                graph.RegisterSingleton<IShell>(() => graph.GetInstance<RibbonShell>());
                graph.RegisterSingleton<IShellRunner, RibbonShellRunner>();
                graph.RegisterSingleton<IStepFactory>(() => new GraphStepFactory(graph));
                graph.RegisterInitializer<ViewModelBase>(vm =>
                {
                    if (vm.UserInputProvider == null && !(vm is DialogHostViewModel))
                    {
                        vm.UserInputProvider = graph.GetInstance<IUserInputProvider>();
                    }
                });
            });
        }

        /// <summary>
        /// Shows a splash screen from the start of the shell until its window is up.
        /// </summary>
        public static ICompositionHostBuilder UseDevExpressSplash(this ICompositionHostBuilder hostBuilder)
        {
            if (hostBuilder == null) throw new ArgumentNullException(nameof(hostBuilder));
            return hostBuilder.Compose((graph, _) => graph.RegisterInstance(new SplashOptions()));
        }

        /// <summary>
        /// The ribbon's elements get their tool tips from the builder, by key.
        /// </summary>
        public static ICompositionHostBuilder UseToolTipBuilder(this ICompositionHostBuilder hostBuilder, IToolTipBuilder toolTipBuilder)
        {
            if (hostBuilder == null) throw new ArgumentNullException(nameof(hostBuilder));
            if (toolTipBuilder == null) throw new ArgumentNullException(nameof(toolTipBuilder));
            return hostBuilder.Compose((graph, _) => graph.RegisterInstance(toolTipBuilder));
        }

        /// <summary>
        /// Registers the options object of this type, configured by every call made for it.
        /// </summary>
        public static ICompositionHostBuilder UseOptions<T>(this ICompositionHostBuilder hostBuilder, Action<T> configure) where T : class, new()
        {
            if (hostBuilder == null) throw new ArgumentNullException(nameof(hostBuilder));
            var key = OptionsKeyPrefix + typeof(T).FullName;
            if (!hostBuilder.Properties.TryGetValue(key, out var stored))
            {
                var options = new T();
                stored = options;
                hostBuilder.Properties[key] = options;
                hostBuilder.Compose((graph, _) => graph.RegisterInstance(options));
            }

            configure?.Invoke((T)stored);
            return hostBuilder;
        }

        /// <summary>
        /// Adds a singleton attachment, attached to the shell window once it is built.
        /// </summary>
        public static ICompositionHostBuilder UseWindowAttachment<T>(this ICompositionHostBuilder hostBuilder) where T : class, IWindowAttachment
        {
            if (hostBuilder == null) throw new ArgumentNullException(nameof(hostBuilder));
            return hostBuilder.Compose((graph, _) => graph.Collection.Append<IWindowAttachment, T>(Lifestyle.Singleton));
        }

        /// <summary>
        /// Adds a singleton on-demand UI builder, attached to the ribbon once the shell has loaded
        /// it.
        /// </summary>
        public static ICompositionHostBuilder UseOnDemandRibbonBuilder<T>(this ICompositionHostBuilder hostBuilder) where T : class, IOnDemandUIBuilder
        {
            if (hostBuilder == null) throw new ArgumentNullException(nameof(hostBuilder));
            return hostBuilder.Compose((graph, _) => graph.Collection.Append<IOnDemandUIBuilder, T>(Lifestyle.Singleton));
        }
    }
}
