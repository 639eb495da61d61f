/*
 * Starts the driver manager. It refuses to continue without administrator rights, then builds a
 * file logger and parses the command line. A help request is logged and the process exits.
 * Otherwise it creates the main window and one CameraSeries object per product, and the shared
 * Installation object inspects the machine and marks upgrades. In silent mode the requested
 * upgrades and installs run on the startup thread, and their result becomes the exit code.
 * Otherwise the window is shown, one product is preselected, and the same processing runs on a
 * background task whose result is dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DriverManager.Properties;
using Serilog;

namespace DriverManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Set once in OnStartup, so it is null if read before startup runs.
        /// </summary>
        internal ILogger Logger { get; private set; }
        /// <summary>
        /// Filled in OnStartup. CameraSeries.BuildDetailsText and the default selection look up
        /// entries here by exact type, so the list must hold a PyrocamIII, a Xenics and an SP932U.
        /// </summary>
        internal List<CameraSeries> _series;
        /// <summary>
        /// Shared by every CameraSeries through Application.Current. It must exist before any
        /// series installs, removes, or configures its buttons.
        /// </summary>
        internal Installation Installation;

        public App()
        {
            //Since we are checking for Admin credentials, we want to let the user know immediately 
            CheckAdministrativePrivilege();
        }

        /// <summary>
        /// True when the current Windows identity is in the built-in Administrators role. A new
        /// principal is built on every read.
        /// </summary>
        private bool IsAdministrator
        {
            get
            {
                System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);
                return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            CheckAdministrativePrivilege();

            //For the purpose of debugging and ease-of-access we point output to a directory within CommonApplicationData
            var logPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Fenreria\DriverManager\Logs", "Application-Log-{Date}.txt");
            // The output template prefixes each message with a timestamp, the level, the thread id
            // padded to four digits and the source context.
            Logger = SerilogFactory.BuildLogger(logPath,
                "[{Timestamp:yyyyMMdd:HH:mm:ss.fff}][{Level}][{ThreadId:D4}][{SourceContext}] {Message}{NewLine}{Exception}",
                209715200, 15);
            // The async sink is flushed when the program exits, so the help text and a silent
            // run's last lines reach the log.
            Exit += (sender, args) => Log.CloseAndFlush();

            var argumentParser = new ArgumentParser();
            argumentParser.Parse(e.Args);

            // Help takes precedence over every other switch. With -h -s -u, the help text is
            // logged and the process ends with 0 before any window or series is created.
            if (argumentParser.Help)
            {
                var exitCode = 0;
                Logger.Information(DriverManager.Properties.Resources.CommandLineHelp);
                Logger.Information($"Shutting down with exit code {exitCode}");
                Shutdown(exitCode);
                return;
            }

            var mainWindow = new MainWindow(Logger);
            // Each CameraSeries constructor adds its own tree item to mainWindow.productTreeView,
            // so the order of this list is the order of the product tree.
            _series = new List<CameraSeries>
            {
                new BeamWatch(mainWindow),
                new BeamWatchAM(mainWindow),
                new Gevicam(mainWindow),
                new L11050Series(mainWindow),
                new LT665LW230(mainWindow),
                new PointGrey(mainWindow),
                new PyrocamIII(mainWindow),
                new PyrocamIIIHR(mainWindow),
                new PyrocamIV(mainWindow),
                new SP300(mainWindow),
                new SP504S(mainWindow),
                new SP9XX(mainWindow),
                new SP92X(mainWindow),
                new SP932U(mainWindow),
                new SP120X(mainWindow),
                new FenreriaSP(mainWindow),
                new Xenics(mainWindow),
                new PowerMeter(mainWindow)
            };

            // Must be created before the calls below, because every series reaches it through
            // App.Installation for installs, removals and button state.
            Installation = new Installation(mainWindow, argumentParser.Silent);
            // These machine inspections run before either path below reaches ProcessArguments,
            // whose filters read each series' InstalledDriverState.
            Installation.Evaluate1394BusCompatibility();
            Installation.EnumerateInstalledDrivers();
            mainWindow.HighlightUpgrades();

            //if Silent, just perform requested operations and exit
            if (argumentParser.Silent)
            {
                Logger.Information("Running silent");
                // Runs synchronously so the exit code can be the returned 0 or 3010. The main
                // window is created but never shown.
                var result = ProcessArguments(argumentParser);
                Logger.Information($"Shutting down with exit code {result}");
                Shutdown(result);
                return;
            }

            //Show Not Silent
            mainWindow.Show();

            //Select the SP932U by default
            foreach (var item in mainWindow.productTreeView.Items)
            {
                // Matches on the tree item's header text. Setting IsSelected raises that item's
                // Selected event, which calls the series' Select to fill in the buttons, details
                // and image.
                if ((string)((System.Windows.Controls.TreeViewItem)item).Header ==
                    _series.Find(x => x.GetType() == typeof(SP932U)).DisplayName)
                {
                    ((System.Windows.Controls.TreeViewItem)item).IsSelected = true;
                }
            }

            //Launch an async process to install any driver(s) and/or upgrade any driver(s)
            Task.Run(() => ProcessArguments(argumentParser));
        }

        /// <summary>
        /// Applies -u first and the named series second. Returns 3010 if any single upgrade or
        /// install reported RebootRequired, otherwise 0, which includes the case where nothing was
        /// requested.
        /// </summary>
        private int ProcessArguments(ArgumentParser argumentParser)
        {
            var rebootRequired = false;

            if (argumentParser.Upgrade) // -u
            {
                Logger.Information("Will upgrade existing drivers");
                // Only series already in the Upgrade state are touched. Installed, NotInstalled
                // and Downgrade series are left alone even with -u.
                foreach (var series in _series.Where(s => s.InstalledDriverState == CameraSeries.DriverState.Upgrade))
                {
                    Logger.Information($"Found {series.GetType().Name} with available upgrade from {series.InstalledVersion} to {series.Version}");
                    var result = series.Upgrade();
                    if (result.RebootRequired)
                    {
                        Logger.Information($"Upgrade of {series.GetType().Name} requires reboot");
                        rebootRequired = true;
                    }
                }
            }

            if (argumentParser.SeriesToInstall.Any())
            {
                foreach (var requestedSeries in argumentParser.SeriesToInstall)
                {
                    Logger.Information($"Will install drivers for {requestedSeries}");
                }

                // Find our CameraSeries instances for the requested drivers and install them if not installed already
                var seriesToInstall = argumentParser.SeriesToInstall.Select(request =>
                    _series.FirstOrDefault(s => string.Compare(s.GetType().Name, request, StringComparison.OrdinalIgnoreCase) == 0)).Where(s => s != null && s.InstalledDriverState == CameraSeries.DriverState.NotInstalled);

                // Names match class names case-insensitively, so sp932u selects the SP932U
                // instance. Unknown names become null and are dropped, and any series not in
                // NotInstalled is skipped. The query is lazy, so each state is checked only when
                // the loop reaches it.
                foreach (var series in seriesToInstall)
                {
                    var result = series.Install();
                    if (result.RebootRequired)
                    {
                        Logger.Information($"Install of {series.GetType().Name} requires reboot");
                        rebootRequired = true;
                    }
                }
            }

            return rebootRequired ? 3010 : 0;
        }

        /// <summary>
        /// Closing an OK-only message box also returns OK, so once the warning appears the process
        /// is killed either way. Kill ends the process at once, without raising the application's
        /// Exit event.
        /// </summary>
        private void CheckAdministrativePrivilege()
        {
            //For the purpose of checking Administrative privileges
            string message = string.Empty;
                 message = "Administrative Privileges are required to run the Fenreria Camera Driver Manager.\r\n" +
                           "\r\n" + "Please restart using \"Run As Administrator\".\r\n" +

                           "\r\n" + "The application will now exit.";
            string caption = "Insufficient Privileges";

            if (!IsAdministrator)
            {
                System.Windows.MessageBoxResult adminMessage = MessageBox.Show(message, caption, System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                if (adminMessage == System.Windows.MessageBoxResult.OK)
                {
                    Process.GetCurrentProcess().Kill();
                }
            }
        }
    }
}
