/*
 * Connects the main window's WPF events to actions on camera series kept in the running App's
 * `_series` list. Every action handler resolves its target by scanning that list for the first
 * series flagged Selected, so the sender is never used. Install, Remove, Upgrade and Refresh then
 * call HighlightUpgrades, which restyles the top-level tree items by matching each item's header
 * text to a series DisplayName. The PDF handler hands its work to a new thread.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Data;
using Serilog.Debugging;
using Serilog.Enrichers;
using Serilog.Events;
using Serilog.Sinks;
using Serilog.Sinks.Async;
using Serilog.Sinks.RollingFile;

namespace DriverManager
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Construction/Initialization/Destruction

        /// <summary>
        /// Stores the logger and subscribes WhenActivated before calling Activate, so the handler
        /// is attached before activation is requested.
        /// </summary>
        public MainWindow(ILogger logger)
        {
            InitializeComponent();
            Logger = logger;
            Activated += WhenActivated;
            Activate();  
        }

        private void WhenActivated(object sender, EventArgs e)
        {
            // Detaching here means the handler runs only on the first activation.
            Activated -= WhenActivated;
        }

        #endregion Construction/Initialization/Destruction

        #region Methods

        private void versionLabel_Initialized(object sender, EventArgs e)
        {
            var asm = Assembly.GetExecutingAssembly();
            var myFileVersionInfo = FileVersionInfo.GetVersionInfo(asm.Location);
            var driverManagerVersion = new Version(myFileVersionInfo.FileVersion);
            versionLabel.Content = "v" + driverManagerVersion.Major + "." + driverManagerVersion.Minor;
            if (driverManagerVersion.Build > 0)
            {
                versionLabel.Content += "." + driverManagerVersion.Build;
            }
        }

        private void Install(object sender, RoutedEventArgs e)
        {
            // The selected series is taken from the App list, not from the clicked control. If
            // nothing is selected, only the highlighting runs.
            CameraSeries camera = GetSelectedCameraSeries(sender);
            camera?.InstallAsync();
            HighlightUpgrades();
        }

        private void Remove(object sender, RoutedEventArgs e)
        {
            CameraSeries camera = GetSelectedCameraSeries(sender);
            camera?.RemoveAsync();
            HighlightUpgrades();
        }

        private void Upgrade(object sender, RoutedEventArgs e)
        {
            CameraSeries camera = GetSelectedCameraSeries(sender);
            camera?.UpgradeAsync();
            HighlightUpgrades();
        }

        /// <summary>
        /// Supersets WPF Select Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeItemSelect(object sender, RoutedEventArgs e)
        {
            // Selection comes from the series' own Selected flag, so this acts on whichever series
            // is already marked selected.
            CameraSeries camera = GetSelectedCameraSeries(sender);
            camera?.Select();
        }

        private void exitBtn_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void productTreeView_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The refresh button is visible only while the mouse is over the product tree.
            refreshBtn.Visibility = Visibility.Visible;
        }

        private void productTreeView_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            refreshBtn.Visibility = Visibility.Hidden;
        }

        private void refreshBtn_Click(object sender, RoutedEventArgs e)
        {
            var app = (App)Application.Current;
            // Drivers are enumerated again before Select and HighlightUpgrades run, so both work
            // from the newly read installed state.
            app.Installation.EnumerateInstalledDrivers();
            CameraSeries camera = GetSelectedCameraSeries(sender);
            camera?.Select();
            HighlightUpgrades();
        }

        /// <summary>
        /// PDF button. Opens the document of the selected series on a separate thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void PDFBtn_Click(object sender, RoutedEventArgs e)
        {
            // The series is looked up on the UI thread and captured by the lambda, and it may be
            // null. The thread is started and never joined, so the click returns at once.
            CameraSeries currentCamera = GetSelectedCameraSeries(sender);
            var pdfThread = new Thread(() =>
            {
                //Get the application object
                var app = (App)Application.Current;
                app.Installation.OpenPDF(currentCamera);
            });
            pdfThread.Start();
        }

        /// <summary>
        /// Changes the text by highlight to show current state.
        /// Only the product name will be highlighted to indicate state.
        /// </summary>
        public void HighlightUpgrades()
        {
            var app = (App)Application.Current;
            string currentDisplayName = string.Empty;
            // Only top-level items are visited. The foreach casts each item to TreeViewItem and
            // throws if an item is of another type.
            foreach(TreeViewItem item in productTreeView.Items)
            {
                currentDisplayName = item.Header.ToString();
                // List.Find returns the first series whose DisplayName equals the header text. If
                // no series matches, that item keeps its current styling.
                CameraSeries camera = app._series.Find(x => x.DisplayName == currentDisplayName);
                if (camera != null)
                {
                    // Upgrade is shown crimson and bold. The other three listed states reset the
                    // color, weight and style, and any other state leaves the item unchanged.
                    switch (camera.InstalledDriverState)
                    {
                    case CameraSeries.DriverState.Upgrade:
                        item.Foreground = Brushes.Crimson;
                        item.FontWeight = FontWeights.Bold;
                        break;
                    case CameraSeries.DriverState.Installed:
                    case CameraSeries.DriverState.NotInstalled:
                    case CameraSeries.DriverState.Downgrade:
                        item.Foreground = Brushes.Black;
                        item.FontWeight = FontWeights.Normal;
                        item.FontStyle = FontStyles.Normal;
                        break;
                    default:
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first series in list order whose Selected is true, or null when none is
        /// selected.
        /// </summary>
        private CameraSeries GetSelectedCameraSeries(object sender)
        {
            var app = (App)Application.Current;
            foreach (var series in app._series)
            {
                if (series.Selected == true)
                {
                    return series;
                }
            }
            return null;
        }

        #endregion Methods
        #region Properties

        /// <summary>
        /// Only the constructor sets this, because the setter is private.
        /// </summary>
        public ILogger Logger { get; private set; }

        #endregion Properties
    }
}
