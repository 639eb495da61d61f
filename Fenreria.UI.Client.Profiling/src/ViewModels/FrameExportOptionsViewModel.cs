/*
 * Keeps the frame save format in two places, the application settings and the persistence manager.
 * A single TIFF on/off flag drives it. The format is loaded and pushed to the manager on
 * construction, and each change to the flag writes both places again.
 */
using EvsaLix.Configuration;
using EvsaLix.UI.ViewModels;
using Fenreria.Interfaces;
using Fenreria.UI.Client.Configuration;

namespace Fenreria.UI.Client.ViewModels
{
    public class FrameExportOptionsViewModel : ViewModelBase
    {
        private readonly IAppSettings _appSettings;
        private readonly IDataPersistenceManager _dataPersistenceManager;
        private FrameDataType _saveFormat;

        public static readonly SettingPath FrameExportPath = SettingPath.Create("FrameExportOptions");
        public static readonly string SaveFormatKey = "SaveFormat";

        public FrameExportOptionsViewModel(IAppSettings appSettings, IDataPersistenceManager dataPersistenceManager)
        {
            _appSettings = appSettings;
            _dataPersistenceManager = dataPersistenceManager;
            LoadSettings();
        }

        private void LoadSettings()
        {
            // When the setting is missing, assigning false makes sure the format is not TIFF. The
            // setter returns early and persists nothing if the format already isn't TIFF.
            if (!_appSettings.TryGetValue(FrameExportPath, SaveFormatKey, out _saveFormat))
                SaveAsTiff = false;
            // The manager gets the loaded format right away, so it matches the stored setting from
            // construction on.
            _dataPersistenceManager.FrameSaveFormat = _saveFormat;
        }

        private void SaveSettings()
        {
            _appSettings.SetValue(FrameExportPath, SaveFormatKey, _saveFormat);
            _dataPersistenceManager.FrameSaveFormat = _saveFormat;
        }

        public bool SaveAsTiff
        {
            // Any format other than TiffFileImage reads as false.
            get => (_saveFormat == FrameDataType.TiffFileImage);
            set
            {
                if (value == SaveAsTiff) return;
                // Turning the flag off always stores Default. For example, true gives
                // TiffFileImage, and a later false gives Default, each one saved at once.
                _saveFormat = value ? FrameDataType.TiffFileImage : FrameDataType.Default;
                SaveSettings();
            }
        }
    }
}
