/*
 * Implements a file proxy that hands loading and saving to the save/load service and then inspects
 * the status that service reports. A load counts as successful only when the status is Connected,
 * and a save only when it is Success. Any other status becomes an error alert naming the file and
 * the status, shown on the main dialog host's alert bar. Before each call, a progress message is
 * set and the progress display is shown. Exceptions thrown by the service are not caught in these
 * methods.
 */
using BeamPeek.Interfaces.BeamPeek;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using System;
using System.IO;

namespace BeamPeek.Persistance.UI
{
    public class BeamPeekPersistenceManager : FileProxy
    {
        private readonly IBeamPeekSaveLoad _bpsaveLoad;
        private readonly IAppSettings _appSettings;
        private readonly IUserInputProvider _inputProvider;


        public BeamPeekPersistenceManager(
            IAppSettings appSettings,
            IFileSystem fileSystem,
            IFileOperationHandler fileOperationHandler,
            IBeamPeekSaveLoad beamPeekSaveLoad,
            IUserInputProvider inputProvider)
            : base(fileSystem, fileOperationHandler)
        {
            _bpsaveLoad = beamPeekSaveLoad ?? throw new ArgumentNullException(nameof(beamPeekSaveLoad));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _inputProvider = inputProvider ?? throw new ArgumentNullException(nameof(inputProvider));
        }

        protected override void LoadCore(string file, IProgressUpdater progressUpdater)
        {
            // The message is set before Show so the display opens with the right text.
            progressUpdater.ProgressMessage = "Loading Run Data";
            progressUpdater.Show();
            _bpsaveLoad.Load(file);
            // Connected is the only load status treated as success; every other value, including
            // Success, produces an alert.
            if (_bpsaveLoad.Status != BPSaveLoadStatus.Connected)
            {
                // This generic message stays in place for any failing status that the switch below
                // does not name.
                var alertMessage = AlertMessage.Create($"BeamPeekPersistenceManager.LoadCore({file}) Load Failed with {_bpsaveLoad.Status}",
                    AlertSeverity.Error);
                // The switch only changes the wording for four statuses, and every case uses Error
                // severity.
                switch (_bpsaveLoad.Status)
                {
                    case BPSaveLoadStatus.BadFrameOrData:
                        alertMessage = AlertMessage.Create($"BeamPeekPersistenceManager.LoadCore({file}) Load Failed with {_bpsaveLoad.Status}",
                            AlertSeverity.Error);
                        break;
                    case BPSaveLoadStatus.FailedToCreateReadFile:
                        alertMessage = AlertMessage.Create($"BeamPeekPersistenceManager.LoadCore({file}) Load Failed with {_bpsaveLoad.Status}",
                            AlertSeverity.Error);
                        break;
                    case BPSaveLoadStatus.FailedInReading:
                        alertMessage = AlertMessage.Create($"BeamPeekPersistenceManager.LoadCore({file}) Reading data Failed with {_bpsaveLoad.Status}",
                            AlertSeverity.Error);
                        break;
                    // Run means a load was refused rather than attempted, so the message says it
                    // is not allowed at this time.
                    case BPSaveLoadStatus.Run:
                        alertMessage = AlertMessage.Create($"BeamPeekPersistenceManager.LoadCore({file}) Load not allowed at this time. {_bpsaveLoad.Status}",
                            AlertSeverity.Error);
                        break;
                }

                // A failed load shows exactly one alert; the method returns normally, so callers
                // see no exception for these statuses.
                _inputProvider.MainDialogHost.AlertBar.ShowAlert(alertMessage);
            }
        }

        protected override void SaveCore(string file, bool overwrite, IProgressUpdater progressUpdater)
        {
            // Save follows the same pattern as LoadCore, but the overwrite flag is not used here.
            progressUpdater.ProgressMessage = "Saving Run Data";
            progressUpdater.Show();
            _bpsaveLoad.Save(file);
            // For saving, Success is the only accepted status, unlike loading, which expects
            // Connected.
            if (_bpsaveLoad.Status != BPSaveLoadStatus.Success)
            {
                var alertMessage = AlertMessage.Create($"BeamPeekPersistenceManager.SaveCore({file}) Save Failed with {_bpsaveLoad.Status}",
                    AlertSeverity.Error);

                // Statuses not listed here, such as Run, keep the generic "Save Failed" text.
                switch (_bpsaveLoad.Status)
                {
                    case BPSaveLoadStatus.FailedInWriting:
                        alertMessage = AlertMessage.Create($"BeamPeekPersistenceManager.SaveCore({file}) Save Failed with writing {_bpsaveLoad.Status}",
                            AlertSeverity.Error);
                        break;
                    case BPSaveLoadStatus.BadFrameData:
                        alertMessage = AlertMessage.Create($"BeamPeekPersistenceManager.SaveCore({file}) Save Failed with bad frame data {_bpsaveLoad.Status}",
                            AlertSeverity.Error);
                        break;
                    case BPSaveLoadStatus.FailedToCreateWriteFile:
                        alertMessage = AlertMessage.Create($"BeamPeekPersistenceManager.SaveCore({file}) Save data Failed with {_bpsaveLoad.Status}",
                            AlertSeverity.Error);
                        break;
                    // NotConnected means the save was refused rather than attempted, so the
                    // message says it is not allowed at this time.
                    case BPSaveLoadStatus.NotConnected:
                        alertMessage = AlertMessage.Create($"BeamPeekPersistenceManager.SaveCore({file}) Save not allowed at this time. {_bpsaveLoad.Status}",
                            AlertSeverity.Error);
                        break;
                }

                _inputProvider.MainDialogHost.AlertBar.ShowAlert(alertMessage);
            }
        }
    }
}
