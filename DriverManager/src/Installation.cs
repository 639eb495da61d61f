/*
 * Installs and removes drivers for the camera series held by the application, and works out which
 * of them are installed. EnumerateInstalledDrivers clears every series, then hands the version and
 * product code of each matching Windows Installer product to series chosen by product name and
 * type. ExecuteSelectedInstallation disables the window's action buttons and runs the bundled
 * installer through ExecuteDriverInstallation, then re-enumerates and reselects the series.
 * ExecuteSelectedRemoval runs msiexec uninstalls of the recorded product codes and does the same
 * on success. _isInstallationActive is true while these installer processes run.
 */
using Microsoft.Deployment.WindowsInstaller;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;

namespace DriverManager
{
    public class Installation
    {
        /// <summary>
        /// When true, failures are only logged and no message box is shown; fixed at construction.
        /// </summary>
        private readonly bool _silent;
        private readonly App _app;
        /// <summary>
        /// Set to true while an installer or uninstaller runs. ExecuteDriverInstallation clears it
        /// in a finally block; ExecuteSelectedRemoval clears it after its last process exits.
        /// </summary>
        public bool _isInstallationActive = false;
        /// <summary>
        /// Set to true by Evaluate1394BusCompatibility once any listed controller is found; the
        /// code here never sets it back to false.
        /// </summary>
        public bool _pyrocamBusCompatibility = false;
        private readonly MainWindow _window;

        /// <summary>
        /// Used by OpenPDF to look up the program associated with a file, which it writes into the
        /// StringBuilder.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern IntPtr FindExecutable(string lpFile,
                    string lpDirectory, StringBuilder lpResult);
        private FlowDocument _detailsFlowDoc = new FlowDocument();


        public Installation(MainWindow window, bool silent)
        {
            _window = window;
            _silent = silent;
            // The running WPF application must be of type App; its _series list is the set of
            // series that enumeration updates.
            _app = (App)System.Windows.Application.Current;
        }

        private ILogger Logger => _window.Logger;

        /// <summary>
        /// Queries WMI Win32_PnPEntity for all devices, keeps those whose name contains "1394", and
        /// returns the start of each device ID. The list is empty, not null, when none match.
        /// </summary>
        public List<string> Enumerate1394BusControllers()
        {
            List<string> bus1394ControllerList = new List<string>();

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select Name, Status, DeviceID from Win32_PnPEntity");
            if (searcher != null)
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // Devices missing any of the three properties are skipped, because calling
                    // ToString on a null value would throw.
                    if (queryObj.GetPropertyValue("Name") != null && queryObj.GetPropertyValue("Status") != null && queryObj.GetPropertyValue("DeviceID") != null)
                    {
                        string deviceName = queryObj.GetPropertyValue("Name").ToString();
                        string deviceStatus = queryObj.GetPropertyValue("Status").ToString();
                        string deviceID = queryObj.GetPropertyValue("DeviceID").ToString();
                        if (deviceName.Contains("1394"))
                        {
                            // Keeps 21 characters, exactly the length of an ID like
                            // "PCI\VEN_104C&DEV_8024". Evaluate1394BusCompatibility compares IDs
                            // in that form.
                            bus1394ControllerList.Add(deviceID.Substring(0, 21));
                        }
                    }
                }
                return bus1394ControllerList;
            }

            return null;
        }
        /// <summary>Determines which drivers are currently installed on the machine and updates the camera series accordingly</summary>
        public void EnumerateInstalledDrivers()
        {
            // Every series is reset first, so a series whose product has been removed ends up with
            // no installed state.
            foreach (CameraSeries series in _app._series)
            {
                series.SetCameraDriverState(null, null);
            }

            var installedProducts =
            ProductInstallation.GetProducts(null /* all products */,
                                            "s-1-1-0" /* Everyone */,
                                             UserContexts.Machine |
                                             UserContexts.UserUnmanaged |
                                             UserContexts.UserManaged);
            // Each product is matched by substrings of its name, and one product may match more
            // than one of the blocks below.
            foreach (ProductInstallation product in installedProducts)
            {
                if (product.ProductName != null)
                {
                    if (product.ProductName.Contains("eBUS SDK"))
                    {
                        foreach (CameraSeries series in _app._series)
                        {
                            // BaseType only matches direct subclasses, such as PyrocamIIIHR,
                            // PyrocamIV and SP120X; a deeper subclass would not match.
                            if (series.GetType().BaseType == typeof(Pleora))
                            {
                                series.SetCameraDriverState(product.ProductVersion, product.ProductCode);
                            }
                        }
                    }
                    if (product.ProductName.Contains("Fenreria Camera Drivers (Quabevel") ||
                        product.ProductName.Contains("QuabevelCameraDriverInstallation"))
                    {
                        foreach (CameraSeries series in _app._series)
                        {
                            // Only direct subclasses of QuabevelCameraSeries, such as SP932U,
                            // receive this product's state.
                            if (series.GetType().BaseType == typeof(QuabevelCameraSeries))
                            {
                                series.SetCameraDriverState(product.ProductVersion, product.ProductCode);
                            }
                        }
                    }
                    if (product.ProductName.Contains("FlyCap2") || product.ProductName.Contains("PGRCameraDriverInstallation"))
                    {
                        foreach (CameraSeries series in _app._series)
                        {
                            // Direct subclasses such as SP300, SP92X and SP9XX match here; the
                            // next branch also covers an object whose exact type is PointGrey.
                            if (series.GetType().BaseType == typeof(PointGrey))
                            {
                                series.SetCameraDriverState(product.ProductVersion, product.ProductCode);
                            }
                            else if (series.GetType() == typeof(PointGrey))
                            {
                                series.SetCameraDriverState(product.ProductVersion, product.ProductCode);
                            }
                        }

                    }
                    if (product.ProductName.Contains("PyrocamIIICameraDriverInstallation"))
                    {
                        // Find returns the first series of exactly this type, or null when the
                        // list has none.
                        CameraSeries pyroIII = _app._series.Find(x => x.GetType() == typeof(PyrocamIII));
                        if (pyroIII != null)
                        {
                            pyroIII.SetCameraDriverState(product.ProductVersion, product.ProductCode);
                        }
                    }
                    if (product.ProductName.Contains("PowerMeterDrivers"))
                    {
                        CameraSeries powerMeter = _app._series.Find(x => x.GetType() == typeof(PowerMeter));
                        if (powerMeter != null)
                        {
                            powerMeter.SetCameraDriverState(product.ProductVersion, product.ProductCode);
                        }
                    }
                    if (product.ProductName.Contains("Vimba"))
                    {
                        // Find picks only the first series whose direct base is Vimba, so when
                        // there are several such series, only that one is updated.
                        CameraSeries vimbaSP = _app._series.Find(x => x.GetType().BaseType == typeof(Vimba));
                        if (vimbaSP != null)
                        {
                            // Transport-layer products are kept as extra components rather than as
                            // the driver state; the second loop of ExecuteSelectedRemoval
                            // uninstalls them.
                            if (product.ProductName.Contains("Transport Layer"))
                            {
                                vimbaSP.InstalledComponents.Add(product.ProductVersion, product.ProductCode);
                            }
                            else
                            {
                                vimbaSP.SetCameraDriverState(product.ProductVersion, product.ProductCode);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Without exceptions this validates whether the pyrocam is compatible with the 1394 controller</summary>
        public void Evaluate1394BusCompatibility()
        {
            var bus1394ControllerList = Enumerate1394BusControllers();
            // Null is returned only when no searcher exists, and then the flag is left unchanged.
            if (bus1394ControllerList == null)
            {
                return;
            }

            foreach (string bus1394Controller in bus1394ControllerList)
            {
                // The first 21-character ID that equals one entry of this fixed list sets the
                // flag.
                if (bus1394Controller == "PCI\\VEN_104C&DEV_8024" ||
                    bus1394Controller == "PCI\\VEN_11C1&DEV_5811" ||
                    bus1394Controller == "PCI\\VEN_1180&DEV_0832" ||
                    bus1394Controller == "PCI\\VEN_104C&DEV_8025" ||
                    bus1394Controller == "PCI\\VEN_11C1&DEV_5901" ||
                    bus1394Controller == "PCI\\VEN_104C&DEV_823F")
                {
                    _pyrocamBusCompatibility = true;
                }
            }
        }

        /// <summary>
        /// Runs the series' bundled installer, passing it the log folder, and returns its exit code
        /// as the result. A missing path setting or installer file gives an error result with exit
        /// code -1 instead. After a successful run, the console service is restarted if the series
        /// asks for it.
        /// </summary>
        public InstallationResult ExecuteDriverInstallation(CameraSeries cameraSeries)
        {
            _isInstallationActive = true;

            Logger.Information($"Installing {cameraSeries.GetType().Name} driver version {cameraSeries.Version}");

            InstallationResult result;
            try
            {
                // FenreriaSP and Xenics return null for both, so they always take this branch; the
                // finally block still clears the flag on this early return.
                if (cameraSeries.RelativePath == null || cameraSeries.InstallationEntry == null)
                {
                    Logger.Error($"The relative path or installation entry is not specified for this camera series");
                    return new InstallationResult("Could not find the installer directory for " + cameraSeries.GetType().Name);
                }

                // Specify the full install path
                string directoryLocation = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase) ?? string.Empty).LocalPath;
                // CodeBase is a file URI, so its directory goes through Uri.LocalPath first. For
                // PyrocamIII the installer is then expected at <assembly
                // dir>\Installers\PyrocamIII\PyrocamIIISetup.exe.
                string installDir = Path.Combine(directoryLocation, "Installers");
                string installDirWithRelativePath = Path.Combine(installDir, cameraSeries.RelativePath);
                string installPath = Path.Combine(installDirWithRelativePath, cameraSeries.InstallationEntry);

                if (!File.Exists(installPath))
                {
                    Logger.Error($"Could not find {installPath} to proceed with the installation");
                    return new InstallationResult("Could not find the installer files for " + cameraSeries.GetType().Name);
                }

                // *** Create Installation Log Folder *** //
                string downloadsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Fenreria\DriverManager\Install");
                // Installer logs go to CommonApplicationData\Fenreria\DriverManager\Install, and
                // this folder is passed to the installer.
                if (!Directory.Exists(downloadsDirectory))
                {
                    Directory.CreateDirectory(downloadsDirectory);
                }

                // Series derived from Vimba get "-i <log folder>"; all others get the log folder
                // as their only argument. Redirecting output requires UseShellExecute to be false.
                using (var process = new System.Diagnostics.Process
                {
                    StartInfo = new ProcessStartInfo(installPath)
                    {
                        Arguments = cameraSeries.GetType().BaseType == typeof(Vimba)
                                    ? "-i " + downloadsDirectory
                                    : downloadsDirectory,
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                    }
                })
                {
					// The handler runs on a thread-pool thread; a null Data marks the end of the
					// stream, and empty lines are not logged.
					process.OutputDataReceived += (sender, args) =>
					{
						if (!string.IsNullOrEmpty(args.Data))
						{
							Logger.Information(args.Data);
						}
					};

                    process.Start();

                    // Must follow Start; reading asynchronously keeps a full output pipe from
                    // blocking the installer.
                    process.BeginOutputReadLine();

                    // There is no timeout. This overload also waits until the redirected output
                    // has been fully read, so every line is logged before the exit code is used.
                    process.WaitForExit();

                    result = new InstallationResult(process.ExitCode);

                    Logger.Information($"Installation completed with exit code {result.ExitCode}");
                }
            }
            finally
            {
                _isInstallationActive = false;
            }

            // Success includes exit code 3010. The restart happens after the flag has already been
            // cleared.
            if (result.Successful && cameraSeries.RestartConsoleService)
            {
                RestartConsoleService();
            }

            return result;
        }

        /// <summary>
        /// Catches and logs any exception, such as FileNotFoundException when the registry value or
        /// executable is missing, so the installation result is still returned.
        /// </summary>
        private void RestartConsoleService()
        {
            try
            {
                Logger.Information("Restarting the console service");
                ConsoleServiceHelper.RestartConsoleService();
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "An error occurred while restarting the console service");
            }
        }

        public InstallationResult ExecuteSelectedInstallation(CameraSeries cameraSeries)
        {
            // The buttons are disabled through the dispatcher, so this can run off the UI thread;
            // it returns before they are actually disabled.
            DisableButtonDuringInstallAction();

            var result = ExecuteDriverInstallation(cameraSeries);
            // Exit codes 0 and 3010 do not count as failed.
            if (result.Failed)
            {
                Logger.Information($"Installing {cameraSeries.GetType().Name} driver version {cameraSeries.Version} failed.  Exit Code: {result.ExitCode}");
                if (!_silent)
                {
                    MessageBox.Show("Driver Installation Failed\nExit Code: " + result.ExitCode.ToString() + "\nError: " + result.Error + "\nReboot Required: " + result.RebootRequired.ToString(), "Driver Installation Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // Reevaluate the installed drivers
            EnumerateInstalledDrivers();
            cameraSeries.Select();

            return result;
        }

        /// <summary>
        /// Uninstalls every recorded product code, then every recorded component, with msiexec /x
        /// and a verbose log per product. Series derived from Vimba first run the bundled setup
        /// with -u. The upgrade flag only adds /qb to the main product runs.
        /// </summary>
        public void ExecuteSelectedRemoval(CameraSeries cameraSeries, bool upgrade = false)
        {
            Logger.Information($"Uninstalling {cameraSeries.GetType().Name} driver version {cameraSeries.Version}");

            DisableButtonDuringInstallAction();

            string downloadsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Fenreria\DriverManager\Uninstall");
            if (!Directory.Exists(downloadsDirectory))
            {
                Directory.CreateDirectory(downloadsDirectory);
            }

            _isInstallationActive = true;

            // This setup call is waited on before the msiexec loops start, and the msiexec loops
            // run as well.
            if (cameraSeries.GetType().BaseType == typeof(Vimba))
            {
                string directoryLocation = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase) ?? string.Empty).LocalPath;
                string vimbaInstallPath = Path.Combine(directoryLocation, @"Installers\Vimba", @"VimbaSetup.exe");
                ProcessStartInfo vimbaStartInfo = new ProcessStartInfo { FileName = vimbaInstallPath, Arguments = "-u" };
                Process vimbaInstaller = new Process { StartInfo = vimbaStartInfo };
                vimbaInstaller.Start();
                vimbaInstaller.WaitForExit();
            }

            ProcessStartInfo startInfo = new ProcessStartInfo("msiexec.exe");
            Process installer = new Process { StartInfo = startInfo };
            int count = 0;
            foreach (string prodCode in cameraSeries.InstalledProductCode)
            {
                string logName = $@"{cameraSeries.GetType().Name}-{cameraSeries.Version}-{DateTime.Now:yyyyMMdd-HHmmss}-{count++}.txt";
                string path = Path.Combine(downloadsDirectory, logName);
                // /qb gives msiexec its basic UI; without it, msiexec shows its default UI.
                if (upgrade)
                {
                    startInfo.Arguments = @"/qb /x " + prodCode + " /l*v \"" + path + "\"";
                }
                else
                {
                    startInfo.Arguments = @"/x " + prodCode + " /l*v \"" + path + "\"";
                }
                installer.Start(); // this will cause a race condition since the calls are async
                installer.WaitForExit();// so wait before going into the other loop.
            }

            if (cameraSeries.InstalledComponents.Count > 0)
            {
                // Component products are removed with /qb whether or not upgrade is set.
                foreach (string prodCode in cameraSeries.InstalledComponents.Values)
                {
                    string logName = $@"{cameraSeries.GetType().Name}-{cameraSeries.Version}-{DateTime.Now:yyyyMMdd-HHmmss}-{count++}.txt";
                    string path = Path.Combine(downloadsDirectory, logName);
                    if (upgrade)
                    {
                        startInfo.Arguments = @"/qb /x " + prodCode + " /l*v \"" + path + "\"";
                    }
                    else
                    {
                        startInfo.Arguments = @"/qb /x " + prodCode + " /l*v \"" + path + "\"";
                    }
                    installer.Start(); // this will cause a race condition since the calls are async
                    installer.WaitForExit();// so wait before going into the other loop.
                }
            }

            _isInstallationActive = false;

            // Success is judged from the exit code of the last msiexec run only.
            if (installer.ExitCode == 0)
            {
                Logger.Information($"Uninstalling {cameraSeries.GetType().Name} driver version {cameraSeries.Version} successful.  Exit Code: {installer.ExitCode}");
                EnumerateInstalledDrivers();
                cameraSeries.Select();
            }
            else
            {
                Logger.Information($"Uninstalling {cameraSeries.GetType().Name} driver version {cameraSeries.Version} failed.  Exit Code: {installer.ExitCode}");
                if (!_silent)
                {
                    MessageBox.Show("Driver Removal Failed\nExit Code: " + installer.ExitCode.ToString(), "Driver Removal Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        
        /// <summary>
        /// Writes the PDF resource chosen by the series' ToString text to a temp file and opens it
        /// with the program associated with that file. An unlisted series throws ArgumentException
        /// before anything is written.
        /// </summary>
        public void OpenPDF(CameraSeries cameraClass)
        {
            // Goes up from the roaming application-data folder to the Local\Temp folder under the
            // same profile.
            string strPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"..\Local\Temp\");
            byte[] btFile;
            switch (cameraClass.ToString())
            {
                case "DriverManager.PyrocamIII":
                    btFile = Properties.Resources.BUL_0011;
                    break;
                case "DriverManager.PyrocamIV":
                    btFile = Properties.Resources.UserNotesforGigECameras;
                    break;
                case "DriverManager.Gevicam":
                case "DriverManager.Goldeye":
                    btFile = Properties.Resources.UserNotesforGigECameras;
                    break;
                case "DriverManager.Xenics":
                    btFile = Properties.Resources.UserNotesforXEVACameras;
                    break;
                default:
                    throw new ArgumentException(cameraClass + " does not have a pdf to open.");

            }
            try
            {
                // Every series uses this one file name, so each call overwrites the previous file.
                string strTempFile = strPath + "50XXX.pdf";
                using (FileStream fs = new FileStream(strTempFile, FileMode.Create))
                {
                    fs.Write(btFile, 0, btFile.Length);
                }
                // A capacity of 260 matches the Windows MAX_PATH limit for the returned path.
                StringBuilder sb = new StringBuilder(260);
                FindExecutable(strTempFile, null, sb);
                System.Diagnostics.Process.Start(sb.ToString(), strTempFile);
            }
            catch (Exception e)
            {
                // Writes to DriverManager.log in the current working directory, replacing any
                // earlier content.
                File.WriteAllText("DriverManager.log", e.ToString());
            }
        }
        
        //Disables Button When Install or Upgradge in Progress
        private void DisableButtonDuringInstallAction()
        {
            // BeginInvoke queues the change onto the window's UI thread, so callers on other
            // threads can use it. It does not wait for the change to happen.
            _window.Dispatcher.BeginInvoke((ThreadStart)(() =>
            {
                _window.installBtn.IsEnabled = false;
                _window.uninstallBtn.IsEnabled = false;
                _window.upgradeBtn.IsEnabled = false;
            }), DispatcherPriority.Normal, null);
        }
    }
}
