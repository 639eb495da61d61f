/*
 * Base type for each installable product. It holds the bundled driver version, the installed
 * version and product codes, and a tree item in the main window. Creating a series adds its item
 * to the tree. Selecting the item runs Select, which queues button, detail-text and image updates
 * on the UI dispatcher. SetCameraDriverState turns an installed version into a DriverState, which
 * drives both the buttons shown and App's command-line upgrade and install filters. Install,
 * Upgrade and the removal calls hand the work to App.Installation, either directly or on a
 * thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DriverManager.Properties;

namespace DriverManager
{
	/// <summary>
	/// NOTE: This class is an abstract class that serves as the abstraction / base class for all the drivers within this application
	/// </summary>
	public abstract class CameraSeries
	{
		public enum DriverState
		{
			Installed,
			NotInstalled,
			Upgrade,
			Downgrade
		}

		public enum PlatformBitness
		{
			x64,
			x86,
			x86x64
		}

		private readonly string _baseText;
        private readonly App _app;
	    private readonly MainWindow _window;
	    private readonly TreeViewItem _treeViewItem;

        // The version of the driver included in this solution
        public Version Version { get; set; }
	    /// <summary>
	    /// Upgrade removes the installed driver first unless a subclass returns false, as Pleora
	    /// does.
	    /// </summary>
	    public virtual bool RemoveBeforeUpgrade { get; } = true;

	    /// <summary>
	    /// BaseText and DisplayName are read here, in the base constructor. Subclass values come
	    /// from const or field initializers, which C# runs before the base constructor, so they are
	    /// already set. Requires the running App as Application.Current.
	    /// </summary>
	    protected CameraSeries(MainWindow window, Version driverVersion)
		{
			Version = driverVersion;
			InstalledVersion = null;
			InstalledProductCode = new List<string>();
			InstalledComponents = new Dictionary<Version, string>();
			_baseText = BaseText;
			DetailText = new FlowDocument();
			InstalledDriverState = DriverState.NotInstalled;
			_window = window;
		    _app = (App) Application.Current;
		    _treeViewItem = new TreeViewItem {Header = DisplayName};
		    _treeViewItem.Selected += _treeViewItem_Selected;
		    _window.productTreeView.Items.Add(_treeViewItem);
		}

	    private void _treeViewItem_Selected(object sender, RoutedEventArgs e)
	    {
	        Select();
	    }

	    public virtual bool RestartConsoleService => false;
	    protected abstract Uri GetImageUri();
		public abstract string RelativePath { get; }
		public abstract string InstallationEntry { get; }
		public abstract string DisplayName { get; }
		public abstract string BaseText { get; }
		public abstract PlatformBitness SupportedPlatformBitness { get; }

	    /// <summary>
	    /// Reads the tree item's state. BuildDetailsText uses it on other series to learn which
	    /// product is shown.
	    /// </summary>
	    public bool Selected => _treeViewItem.IsSelected;

	    public Version InstalledVersion { get; set; }
	    public IList<string> InstalledProductCode { get; private set; }
		public Dictionary<Version, string> InstalledComponents { get; private set; }
		public FlowDocument DetailText { get; set; }
		/// <summary>
		/// Each read builds a new BitmapImage from the subclass's resource URI.
		/// </summary>
		public BitmapImage Image => new BitmapImage(GetImageUri());
		public DriverState InstalledDriverState { get; private set; }

		/// <summary>
		/// A null version clears all product codes and components and means NotInstalled. Otherwise
		/// the code is appended, so repeated calls collect several codes. Comparison uses
		/// System.Version ordering, where an absent component ranks below zero, so bundled 3.50
		/// against installed 3.50.0 gives Downgrade.
		/// </summary>
		public void SetCameraDriverState(Version installedVersion, string productCode)
		{
			InstalledVersion = installedVersion;
			if (installedVersion == null)
			{
				InstalledProductCode.Clear();
				InstalledComponents.Clear();
				InstalledDriverState = DriverState.NotInstalled;
				return;
			}

			InstalledProductCode.Add(productCode);

			if (installedVersion == Version)
			{
				InstalledDriverState = DriverState.Installed;
				return;
			}

			if (installedVersion < Version)
			{
				InstalledDriverState = DriverState.Upgrade;
				return;
			}

			if (installedVersion > Version)
			{
				InstalledDriverState = DriverState.Downgrade;
			}
		}

        /// <summary>
        /// The InstallationResult, including any reboot flag, is discarded here. Install returns it
        /// instead, for ProcessArguments.
        /// </summary>
        public void InstallAsync()
        {
            System.Threading.Tasks.Task.Run(() => _app.Installation.ExecuteSelectedInstallation(this));
        }

	    public InstallationResult Install()
	    {
	        return _app.Installation.ExecuteSelectedInstallation(this);
	    }

		/// <summary>
		/// Runs the removal on a thread-pool task, and the caller is not told when it finishes.
		/// </summary>
		public void RemoveAsync()
	    {
            System.Threading.Tasks.Task.Run(() =>
            {
                _app.Installation.ExecuteSelectedRemoval(this);
            });
        }

        /// <summary>
        /// Same two steps as Upgrade, but on a thread-pool task. The removal completes before the
        /// installation starts because both run in order inside one task.
        /// </summary>
        public void UpgradeAsync()
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                if (RemoveBeforeUpgrade)
                {
                    _app.Installation.ExecuteSelectedRemoval(this, true);
                }

                _app.Installation.ExecuteSelectedInstallation(this);
            });
        }

        /// <summary>
        /// Returns the installation's result, which is what ProcessArguments checks for a reboot.
        /// </summary>
        public InstallationResult Upgrade()
        {
            if (RemoveBeforeUpgrade)
            {
                _app.Installation.ExecuteSelectedRemoval(this, true);
            }

            return _app.Installation.ExecuteSelectedInstallation(this);
        }

        /// <summary>
        /// Virtual so a subclass can extend selection handling. The three steps only queue
        /// dispatcher work and return at once.
        /// </summary>
        public virtual void Select()
		{
			ConfigureActionButtons();
			BuildDetailsText();
			SetImage();
		}

		/// <summary>
		/// Runs on the button's dispatcher. All three buttons share one enabled flag. It is false
		/// when there is no bundled version, an installation is active, or the bitness does not
		/// match Windows, such as an x64-only series on 32-bit Windows. x86x64 is never disabled
		/// for bitness.
		/// </summary>
		public void ConfigureActionButtons()
		{
			_window.installBtn.Dispatcher.BeginInvoke(new Action(() =>
			{
				var isEnabled = true;

				if (Version == null)
				{
					isEnabled = false;
				}

				if (isEnabled && _app.Installation._isInstallationActive)
				{
					isEnabled = false;
				}

				if (SupportedPlatformBitness == PlatformBitness.x86 && Environment.Is64BitOperatingSystem)
				{
					isEnabled = false;
				}

				if (SupportedPlatformBitness == PlatformBitness.x64 && !Environment.Is64BitOperatingSystem)
				{
					isEnabled = false;
				}

				_window.installBtn.IsEnabled = isEnabled;
				_window.uninstallBtn.IsEnabled = isEnabled;
				_window.upgradeBtn.IsEnabled = isEnabled;

				// Every button is hidden first, and only those for the current state are shown.
				// NotInstalled shows Install, Installed shows Uninstall, Upgrade shows Uninstall
				// and Upgrade, and Downgrade shows none.
				_window.installBtn.Visibility = Visibility.Hidden;
				_window.uninstallBtn.Visibility = Visibility.Hidden;
				_window.upgradeBtn.Visibility = Visibility.Hidden;

				switch (InstalledDriverState)
				{
					case DriverState.NotInstalled:
						_window.installBtn.Visibility = Visibility.Visible;
						break;
					case DriverState.Installed:
						_window.uninstallBtn.Visibility = Visibility.Visible;
						break;
					case DriverState.Upgrade:
						_window.uninstallBtn.Visibility = Visibility.Visible;
						_window.upgradeBtn.Visibility = Visibility.Visible;
						break;
					case DriverState.Downgrade:
						_window.uninstallBtn.Visibility = Visibility.Hidden;
						break;
					default:
						break;
				}
			}), DispatcherPriority.Normal, null);
		}

		/// <summary>
		/// Rebuilds DetailText from scratch on the UI dispatcher. It adds the base text, then any
		/// warnings, then a version section for Installed, Upgrade or Downgrade (none for
		/// NotInstalled), then a note when the bitness does not fit this Windows.
		/// </summary>
		public void BuildDetailsText()
		{
            _window.detailsTxtBox.Dispatcher.BeginInvoke(new Action(() =>
			{
				DetailText.Blocks.Clear();
				DetailText.Blocks.Add(new Paragraph(new Run(_baseText)));

                // Major and minor are parsed as one number with the invariant culture, so 6.1
                // gives 6.1 and meets the threshold below, while 6.0 falls short.
                var osVer = Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor;
                // Checks whether the PyrocamIII item is selected, not this series. Find needs a
                // PyrocamIII in App._series.
                var isSelected = _app._series.Find(x => x.GetType() == typeof(PyrocamIII)).Selected;

                if (!_app.Installation._pyrocamBusCompatibility && isSelected && Convert.ToDouble(osVer, System.Globalization.CultureInfo.InvariantCulture) >= 6.1)
                {
                    DetailText.Blocks.Add(new Paragraph(new Bold(new Run(Resources.PyrocamIIINonCompatibilityText))));
                    _window.PDFBtn.Visibility = Visibility.Visible;
                }
                else
                {
                    // Outside the Pyrocam warning, the PDF button is visible only while the Xenics
                    // item is selected.
                    var isTypeXenics = _app._series.Find(x => x.GetType() == typeof(Xenics)).Selected;
                    _window.PDFBtn.Visibility = isTypeXenics ? Visibility.Visible : Visibility.Hidden;
                }

                if (GetType() == typeof(Xenics))
				{
					DetailText.Blocks.Add(new Paragraph(new Bold(new Run(Resources.Xenics64BitText))));
				}

				var section = new Paragraph();
				switch (InstalledDriverState)
				{
					case DriverState.Installed:
						section.Inlines.Add(new Run(Resources.CurrentlyInstalledText));
						section.Inlines.Add(new Bold(new Run($" (v{InstalledVersion})")));
						DetailText.Blocks.Add(section);
						break;
					case DriverState.Upgrade:
						section.Inlines.Add(new Run(Resources.UpgradeText));
						section.Inlines.Add(new Bold(new Run($" (v{InstalledVersion}) \n\n")));
						section.Inlines.Add(new Run(Resources.UpgradeText2));
						section.Inlines.Add(new Bold(new Run($" (v{Version})")));
						DetailText.Blocks.Add(section);
						break;
					case DriverState.Downgrade:
						section.Inlines.Add(new Run(Resources.DowngradeText));
						section.Inlines.Add(new Bold(new Run($" (v{InstalledVersion}) \n\n")));
						section.Inlines.Add(new Run(Resources.DowngradeText2));
						section.Inlines.Add(new Bold(new Run($" (v{Version})")));
						DetailText.Blocks.Add(section);
						break;
				}

				var osArchitectureSection = new Paragraph();
				switch (SupportedPlatformBitness)
				{
					case PlatformBitness.x64:
						if (!Environment.Is64BitOperatingSystem)
						{
							osArchitectureSection.Inlines.Add(new Bold(new Run(Resources.UnsupportedOn32BitText)));
							DetailText.Blocks.Add(osArchitectureSection);
						}
						break;
					case PlatformBitness.x86:
						if (Environment.Is64BitOperatingSystem)
						{
							osArchitectureSection.Inlines.Add(new Bold(new Run(Resources.UnsupportedOn64BitText)));
							DetailText.Blocks.Add(osArchitectureSection);
						}
						break;
				}

				_window.detailsTxtBox.Document = DetailText;
			}), DispatcherPriority.Normal, null);
		}

		/// <summary>
		/// Queued on the image control's dispatcher, so a call from a background thread is still
		/// applied on the UI thread.
		/// </summary>
		public void SetImage()
		{
            _window.cameraImage.Dispatcher.BeginInvoke(new Action(() =>
			{
				_window.cameraImage.Source = Image;
			}), DispatcherPriority.Normal, null);
		}
	}
}
