/*
 * The Task returned by RunAsync completes when a dedicated thread's Session ends its WPF message
 * loop. All start-up work runs from the Startup handler on that thread. The work follows a fixed
 * order: theme, splash, initializers, window, loaders, attachments, Show, and then the background
 * runners. Session also owns the close flow: Closing is cancelled until the host's shutdown
 * request returns true. Closed then disposes the loaders in reverse order and ends the loop.
 * Optional services are checked through IsRegistered and GetAll before they are resolved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.Composition;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using EvsaLix.UI.Shell.Composition;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.ViewModels.Ribbon;
using EvsaLix.UI.Views;

namespace EvsaLix.UI.Shell.DevExpress
{
    /// <summary>
    /// Runs the ribbon shell on an STA thread of its own: prepares the WPF application, shows the
    /// splash (when asked for), builds the window and lets the loaders fill it, attaches the
    /// window attachments and on-demand UI builders, shows the window and then starts the host's
    /// background runners. Closing the window asks the host's shutdown handlers first; the
    /// window closes only when none keeps it open. The exit code is 0, or 1 when the shell could
    /// not start.
    /// </summary>
    public class RibbonShellRunner : IShellRunner
    {
        public Task<int> RunAsync(CompositionHost host)
        {
            if (host == null) throw new ArgumentNullException(nameof(host));
            // Continuations run asynchronously, so code awaiting the task does not run on the
            // shell thread when SetResult is called.
            var completion = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            var thread = new Thread(() =>
            {
                try
                {
                    // Run blocks until Application.Shutdown; an exception from the loop faults the
                    // task instead of going unhandled on this thread.
                    completion.SetResult(new Session(host).Run());
                }
                catch (Exception exception)
                {
                    completion.SetException(exception);
                }
            })
            {
                Name = "Shell"
            };
            // WPF needs a single-threaded apartment, and it must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return completion.Task;
        }

        private sealed class Session
        {
            private readonly CompositionHost _host;
            private readonly CompositionGraph _graph;
            private readonly CancellationTokenSource _runnersCancellation = new CancellationTokenSource();
            private readonly IAppLogger _logger;
            private System.Windows.Application _application;
            private ShellWindow _window;
            /// <summary>
            /// Set by LoadUIAsync and read by OnClosed, which disposes the loaders in reverse
            /// order.
            /// </summary>
            private IReadOnlyList<IUILoaderElement> _loaders = new IUILoaderElement[0];
            /// <summary>
            /// Set once the host agrees to shut down, so the second Close passes through OnClosing.
            /// </summary>
            private bool _isCloseAllowed;
            /// <summary>
            /// True while a shutdown request is pending, so further close attempts are ignored
            /// until it returns.
            /// </summary>
            private bool _isAskingToClose;

            public Session(CompositionHost host)
            {
                _host = host;
                _graph = host.Graph;
                // Falls back to the default factory so the session can log even when the graph has
                // no IAppLogger.
                _logger = IsRegistered<IAppLogger>() ? _graph.GetInstance<IAppLogger>() : AppLogger.DefaultFactory.CreateLogger<RibbonShellRunner>();
            }

            public int Run()
            {
                // With explicit shutdown, closing the splash or the main window does not end the
                // loop; only Shutdown(1) on failure or Shutdown(0) in OnClosed does.
                _application = new System.Windows.Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                _application.Startup += async (s, e) => await StartAsync();
                // Returns the code passed to Shutdown.
                return _application.Run();
            }

            private async Task StartAsync()
            {
                SplashWindow splash = null;
                RibbonHostViewModel ribbonHost;
                try
                {
                    var name = _graph.GetInstance<ShellName>().Value;
                    var appSettings = IsRegistered<IAppSettings>() ? _graph.GetInstance<IAppSettings>() : null;
                    // Applied before any window exists, so the splash and the shell both use the
                    // restored theme; appSettings is null when none is registered.
                    ShellTheme.Apply(_application, ShellTheme.Restore(appSettings, _graph.GetInstance<ThemeOptions>().DefaultThemeIdentifier));
                    if (IsRegistered<SplashOptions>())
                    {
                        splash = new SplashWindow(name);
                        splash.Show();
                    }

                    var wpfOptions = _graph.GetInstance<WpfOptions>();
                    foreach (var initializer in wpfOptions.Initializers)
                    {
                        initializer.Initialize(_application);
                    }

                    ribbonHost = _graph.GetInstance<RibbonHostViewModel>();
                    var windowViewModel = _graph.GetInstance<WindowViewModel>();
                    windowViewModel.Content = ribbonHost;
                    var shell = _graph.GetInstance<RibbonShell>();
                    _window = new ShellWindow { DataContext = windowViewModel };
                    var shellOptions = _graph.GetInstance<ShellOptions>();
                    // An empty size means no minimum is set.
                    if (!shellOptions.MinWindowSize.IsEmpty)
                    {
                        _window.MinWidth = shellOptions.MinWindowSize.Width;
                        _window.MinHeight = shellOptions.MinWindowSize.Height;
                    }

                    foreach (var initializer in wpfOptions.WindowInitializers)
                    {
                        initializer.Initialize(_window);
                    }

                    _window.FollowAccelerators(ribbonHost.Accelerators);
                    shell.Window = _window;
                    _application.MainWindow = _window;
                    string layout = null;
                    // When there are no settings or no stored layout, layout stays null and
                    // RestoreLayout is given null.
                    appSettings?.TryGetValue(DockLayoutOptionsViewModel.LayoutPath, DockLayoutOptionsViewModel.LayoutKey, out layout);
                    ribbonHost.Dock.RestoreLayout(layout);

                    // Awaited before the attachments, so they see a ribbon the loaders have
                    // filled.
                    await LoadUIAsync(new RibbonUIBuilder(_graph, ribbonHost));

                    foreach (var attachment in GetAll<IWindowAttachment>())
                    {
                        attachment.AttachToWindow(shell);
                    }

                    // Hooked only after a successful start, so a failed start never enters the
                    // shutdown flow.
                    _window.Closing += OnClosing;
                    _window.Closed += OnClosed;
                    _window.Show();
                }
                catch (Exception exception)
                {
                    // Any start-up failure shows the message and ends the loop with code 1; the
                    // background runners are then never started.
                    _logger.Error(exception, "The shell could not start.");
                    MessageBox.Show(exception.Message, "The program could not start", MessageBoxButton.OK, MessageBoxImage.Error);
                    _application.Shutdown(1);
                    return;
                }
                finally
                {
                    // Runs on both paths; under explicit shutdown, closing the splash does not end
                    // the program.
                    splash?.Close();
                }

                // Started only after Show, so the window is usable while the runners start.
                await StartBackgroundRunnersAsync(ribbonHost);
            }

            /// <summary>
            /// Pre-loads every loader, then loads each, in the order they were registered; then
            /// the on-demand UI builders get the ribbon.
            /// </summary>
            private async Task LoadUIAsync(RibbonUIBuilder builder)
            {
                // ToList fixes the instances and their order, so OnClosed disposes the same
                // loaders in reverse.
                _loaders = GetAll<IUILoaderElement>().ToList();
                foreach (var loader in _loaders)
                {
                    await loader.PreLoad(builder);
                }

                foreach (var loader in _loaders)
                {
                    await loader.Load(builder);
                }

                var onDemandBuilders = GetAll<IOnDemandUIBuilder>().ToList();
                // A single registration is added to the collection; Distinct drops it when the
                // same singleton is also in the collection, so each builder is attached once.
                if (IsRegistered<IOnDemandUIBuilder>())
                {
                    onDemandBuilders.Add(_graph.GetInstance<IOnDemandUIBuilder>());
                }

                foreach (var onDemandBuilder in onDemandBuilders.Distinct())
                {
                    onDemandBuilder.AttachToRibbon(builder);
                }
            }

            private async Task StartBackgroundRunnersAsync(RibbonHostViewModel ribbonHost)
            {
                // Reset in finally whatever the outcome.
                ribbonHost.IsStarting = true;
                try
                {
                    // Cancellation from this session's token (set on close) is swallowed; any
                    // other cancellation is reported as a failure.
                    await _host.StartBackgroundRunnersAsync(new StartProgress(ribbonHost), _runnersCancellation.Token);
                }
                catch (OperationCanceledException) when (_runnersCancellation.IsCancellationRequested)
                {
                }
                catch (Exception exception)
                {
                    _logger.Error(exception, "A background runner failed to start.");
                    // Shown in the shell's dialog host, because the window is already up by now.
                    await ribbonHost.DialogHost.ShowAsync(exception.Message, "A part of the program failed to start", EvsaLix.UI.UserInput.MessageBoxChoices.OK, EvsaLix.UI.UserInput.MessageBoxIcon.Error);
                }
                finally
                {
                    ribbonHost.IsStarting = false;
                }
            }

            private async void OnClosing(object sender, CancelEventArgs e)
            {
                if (_isCloseAllowed) return;
                // The handler returns at its first await, so the close must be cancelled now. If
                // shutdown is later agreed, _window.Close raises Closing again, and the first
                // check then lets it pass.
                e.Cancel = true;
                // A second close attempt while the handlers are being asked is ignored.
                if (_isAskingToClose) return;
                _isAskingToClose = true;
                try
                {
                    if (await _host.RequestShutdownAsync(ShutdownCause.WindowClosed))
                    {
                        _isCloseAllowed = true;
                        // Cancelled before closing, so a runner start still in progress ends
                        // through the cancellation catch.
                        _runnersCancellation.Cancel();
                        _window.Close();
                    }
                }
                catch (Exception exception)
                {
                    // The handler is async void, so failures are logged here; the window then
                    // stays open.
                    _logger.Error(exception, "The shutdown failed.");
                }
                finally
                {
                    _isAskingToClose = false;
                }
            }

            private async void OnClosed(object sender, EventArgs e)
            {
                // Reverse of load order; a failing loader is logged and the rest are still
                // disposed.
                foreach (var loader in _loaders.AsEnumerable().Reverse())
                {
                    try
                    {
                        await loader.TryDisposeAsync();
                    }
                    catch (Exception exception)
                    {
                        _logger.Error(exception, "A UI loader failed to dispose.");
                    }
                }

                // Only now does the loop end, so Run returns 0.
                _application.Shutdown(0);
            }

            /// <summary>
            /// A null registration counts as absent.
            /// </summary>
            private bool IsRegistered<T>() => _graph.GetRegistration(typeof(T)) != null;

            private IEnumerable<T> GetAll<T>() where T : class
            {
                // An unregistered collection gives an empty sequence instead of resolving the
                // collection.
                return _graph.GetRegistration(typeof(IEnumerable<T>)) == null ? Enumerable.Empty<T>() : _graph.GetAllInstances<T>();
            }
        }

        /// <summary>
        /// Shows how far the background runners have come in the status bar.
        /// </summary>
        private sealed class StartProgress : IProgressChangeHandler
        {
            private readonly RibbonHostViewModel _ribbonHost;

            public StartProgress(RibbonHostViewModel ribbonHost) => _ribbonHost = ribbonHost;

            public void HandleProgressChange(Progress progress)
            {
                // Passed to the status bar as given.
                _ribbonHost.StartProgress = progress.Percentage;
            }
        }
    }
}
