/*
 * Extends a composition host builder with the BeamPeek shell setup, chaining every call on the
 * same builder so that the settings build up in it. It first resolves application info, JSON
 * settings and typed arguments, then uses those arguments to choose between UI-test mode and a
 * splash screen. Next it adds a file log sink, configures the DevExpress ribbon shell with a theme
 * and initializers, and loads shell assemblies. Last it registers options, window attachments, a
 * shutdown handler, a persister-selector decorator and a background finalizer. The same builder is
 * returned for further chaining.
 */
#region MODULES

using System;
using System.IO;
using System.Windows;
using EvsaLix.Application;
using EvsaLix.Composition;
using EvsaLix.Extensions;
using EvsaLix.UI;
using EvsaLix.UI.Client;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Shell;
using EvsaLix.UI.Shell.Composition;
using EvsaLix.UI.Themes;
using EvsaLix.UI.Views;
using DevExpress.Xpf.Core;
using Serilog;
using Serilog.Events;
using SimpleInjector;

#endregion

namespace BeamPeek.UI.Composition
{
    /// <summary>
    ///    Responsible to build a BeamPeek composition host via the support of the composition host
    ///    builder.
    /// </summary>
    public static class BeamPeekCompositionHostBuilder
    {
        /// <summary>
        ///    Builds a new BeamPeek host with all the required services and data.
        /// </summary>
        /// <param name="hostBuilder">
        ///    Provides the means to build the BeamPeek host.
        /// </param>
        /// <returns>
        ///    The configured host builder.
        /// </returns>
        public static ICompositionHostBuilder BuildBeamPeekShell(this ICompositionHostBuilder hostBuilder)
        {
            // Checked first so that a null builder fails here rather than partway through the
            // chain.
            if (hostBuilder is null) {
                throw new ArgumentNullException(nameof(hostBuilder));
            }

            // Settings and arguments are resolved before any other step because the branch below
            // needs the parsed ApplicationArguments.
            var args = hostBuilder
                      .UseApplicationInfo()
                      .UseJsonAppSettings()
                      .UseApplicationArguments<ApplicationArguments>();

            // Test automation sets a process-wide static flag and skips the splash screen, so only
            // normal runs show it.
            if (args.TestAutomation) {
                ClearAutomationEventsHelper.UITestingEnabled = true;
            }
            else {
                hostBuilder.UseDevExpressSplash();
            }

            hostBuilder
               .Compose((graph, _) => graph.ConfigureSerilog((serilogConfiguration, sinkConfiguration, levelSwitch) =>
                {
                    // Logs Debug and above, with the level switch passed in allowing the level to
                    // change at runtime; each file is capped at 10 × 1024 × 1024 = 10,485,760
                    // bytes and at most 15 files are retained.
                    sinkConfiguration.File(
                        // NOTE: Requires fixed logging path because of installer integration
                        path: WellKnownWindowsDirectories.ProgramData.CombineWithFilePath("Fenreria\\BeamPeek\\Application-Log.txt"),
                        restrictedToMinimumLevel: LogEventLevel.Debug,
                        outputTemplate: "[{Timestamp:yyyyMMdd:HH:mm:ss.fff}][{Level}][{CompositionHost}][{ProcessId:D5}][{ThreadId:D4}][{SourceContext}] {Message}{NewLine}{Exception}",
                        fileSizeLimitBytes: 10L * 1024 * 1024,
                        levelSwitch: levelSwitch,
                        retainedFileCountLimit: 15);

                    // Supplies the value for the {CompositionHost} placeholder in the output
                    // template above; without it that field would be empty in every line.
                    serilogConfiguration.Enrich.WithProperty("CompositionHost", "BeamPeek.UI");
                }));
            
            hostBuilder
               .UseDevExpressRibbonShell(
                    themeOptions => themeOptions.DefaultThemeIdentifier = new ThemeIdentifier(PaperStyle.Light),
                    wpfOptions =>
                    {
                        wpfOptions.AddInitializer(new BeamPeekWpfInitializer());
                        // The BeamPeek window initializer is added only when application info is
                        // present in the builder properties; otherwise windows get only the WPF
                        // initializer.
                        if (hostBuilder.Properties.TryRetrieveApplicationInfo(out var applicationInfo)) {
                            wpfOptions.AddWindowInitializer(new BeamPeekWindowInitializer(applicationInfo));
                        }
                    })
               .UseCompositionSource<BeamPeekCompositionSource>()
               .UseSharedAssemblyMatchers(new Wildcard("BeamPeek.UI*"));

            // Shell assemblies are picked by file name pattern, so any matching UI assembly found
            // is loaded into the shell.
            return hostBuilder
                  .LoadShellAssemblies(new Wildcard("Fenreria.Source.*.UI.dll"))
                  .UseToolTipBuilder(new ResourceToolTipBuilder(Properties.Resources.ResourceManager))
                  .UseOptions<ShellOptions>(
                      option =>
                      {
                          // The main window cannot be resized below 920 by 720.
                          option.MinWindowSize = new Size(width: 920, height: 720);
                      })
                  .UseWindowAttachment<WindowPlacementAttachment>()
                  .UseShutdownHandler<BeamPeekShutDownHandler>()
                  .UseWindowAttachment<BeamPeekCaptionWindowAttachment>()
                  .Compose((graph, configuration) =>
                   {
                       // Wraps the existing IPersisterSelector registration rather than replacing
                       // it, as a single shared instance.
                       graph.RegisterDecorator<IPersisterSelector, BeamPeekPersisterSelector>(Lifestyle.Singleton);
                       graph.RegisterBackgroundRunner<BeamPeekShellFinalizer>();
                   });
        }
    }
}
