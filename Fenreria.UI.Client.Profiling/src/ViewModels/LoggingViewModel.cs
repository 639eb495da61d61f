/*
 * Binds a logging panel to an ILoggingController. The user picks a mode, a frame count or
 * duration, and a target file, and the view model turns these into DisableLogging or EnableLogging
 * calls. State flows both ways. SetupLoggingController pushes user edits to the controller through
 * ConfigureLogging, and it pulls the controller's mode, configuration and progress back into the
 * properties. A mode other than Disabled only reaches the controller once a file path exists, so
 * choosing one without a file opens the save dialog first and falls back to Disabled if no file is
 * picked. Logging failures reach the user through HandleLoggingError as prompts or message boxes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using JetBrains.Annotations;
using ReactiveUI;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Logger;
using Fenreria.UI.Client.Controllers;

namespace Fenreria.UI.Client.ViewModels
{
    public class LoggingViewModel : ViewModelBase
    {
        private readonly ILoggingController _loggingController;
        private readonly IPersisterSelector _persisterSelector;
        /// <summary>
        /// Tracks whether the current data source reports Capturing, fed by the data source
        /// controller's status stream in the constructor.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isCapturing;
        private readonly ObservableAsPropertyHelper<bool> _isLoggingEnabled;

        private int _frameCount;
        /// <summary>
        /// Assigned in SetupLoggingController rather than in the constructor body, which a readonly
        /// field would not allow; mirrors the controller's IsLoggingChange stream.
        /// </summary>
        private ObservableAsPropertyHelper<bool> _isLogging;
        private FileViewModel _loggingFile;
        private double _progress;
        private bool _resetOnCaptureEnable;
        private OptionDescriptor<LoggingMode> _selectedMode;
        private TimeSpan _time;
        private bool _warnOnOverwrite;

        public LoggingViewModel(ILoggingController loggingController, IDataSourceController dataSourceController,
            IPersisterSelector persisterSelector)
        {
            // The data source controller is only used to build IsCapturing, so it is checked but
            // not stored.
            if (dataSourceController == null)
            {
                throw new ArgumentNullException("dataSourceController");
            }
            _loggingController = loggingController ?? throw new ArgumentNullException("loggingController");
            _persisterSelector = persisterSelector ?? throw new ArgumentNullException("persisterSelector");

            // Seeded from the current status so IsCapturing is correct before the first status
            // change arrives.
            _isCapturing = dataSourceController.CurrentDataSourceStatusChange.Select(status => status == DataSourceStatus.Capturing).ToProperty(this,
                                                                                                                                                 x => x.IsCapturing,
                                                                                                                                                 initialValue: dataSourceController.CurrentDataSourceStatus == DataSourceStatus.Capturing)
                                       .DisposeWith(this);
            // Keeps Time positive: 0 or -5 seconds becomes 1 second, while 2.5 seconds passes
            // unchanged.
            this.CoerceProperty(x => x.Time, time => time.TotalSeconds <= 0 ? TimeSpan.FromSeconds(1) : time);

            // Modes[0] must stay the Disabled entry, since every fallback in this class assigns
            // Modes[0] to turn logging off.
            Modes = new List<OptionDescriptor<LoggingMode>>
            {
                new OptionDescriptor<LoggingMode>(LoggingMode.Disabled, SPResource.Disabled, SPResource.LoggingModeDisabledDescription),
                new OptionDescriptor<LoggingMode>(LoggingMode.Continuous, SPResource.Continuous, SPResource.LoggingModeContinuousDescription),
                new OptionDescriptor<LoggingMode>(LoggingMode.Frames, SPResource.Frames, SPResource.LoggingModeFramesDescription),
                new OptionDescriptor<LoggingMode>(LoggingMode.Time, SPResource.Time, SPResource.LoggingModeTimeDescription)
            };
            // Starts at Disabled; the ModeChange subscription in SetupLoggingController then
            // replaces this with the controller's actual mode.
            SelectedMode = Modes[0];

            // True for any selected mode except Disabled; a null selection, which FirstOrDefault
            // in the ModeChange handler can produce, counts as disabled.
            _isLoggingEnabled =
                this.WhenAnyValue(x => x.SelectedMode).Select(m => m != null && m.Option != LoggingMode.Disabled)
                    .ToProperty(this, x => x.IsLoggingEnabled, initialValue: SelectedMode != null && SelectedMode.Option != LoggingMode.Disabled);
            AddDisposable(_isLoggingEnabled);

            // Must run after Modes and SelectedMode exist, because its StartWith subscriptions
            // read and assign them at once.
            SetupLoggingController();
            SelectLoggingFileCommand = ReactiveCommand.CreateFromTask(async () =>
                                                                      {
                                                                          // The dialog runs on a worker thread via Task.Run;
                                                                          // its callback sets LoggingFile and calls
                                                                          // ConfigureLogging.
                                                                          await Task.Run(() => { ShowFileSelectionDialog(); });
                                                                      });
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SelectLoggingFileCommand { get; }

        public bool IsCapturing => _isCapturing.Value;

        public bool IsLoggingEnabled => _isLoggingEnabled.Value;

        public bool IsLogging => _isLogging.Value;

        public IReadOnlyList<OptionDescriptor<LoggingMode>> Modes { get; }

        public OptionDescriptor<LoggingMode> SelectedMode
        {
            get => _selectedMode;
            set => UpdateProperty(ref _selectedMode, value);
        }

        public int FrameCount
        {
            get => _frameCount;
            set => UpdateProperty(ref _frameCount, value);
        }

        public TimeSpan Time
        {
            get => _time;
            set => UpdateProperty(ref _time, value, PropertyUpdateOption.Force);
        }

        public bool ResetOnCaptureEnable
        {
            get => _resetOnCaptureEnable;
            set => UpdateProperty(ref _resetOnCaptureEnable, value);
        }

        public bool WarnOnOverwrite
        {
            get => _warnOnOverwrite;
            set => UpdateProperty(ref _warnOnOverwrite, value);
        }

        public FileViewModel LoggingFile
        {
            get => _loggingFile;
            private set => UpdateProperty(ref _loggingFile, value);
        }

        public double Progress { get => _progress; private set => UpdateProperty(ref _progress, value); }

        /// <summary>
        /// Translates the selected mode into one controller call. Without a file path the effective
        /// mode becomes Disabled, which is what guarantees GetLogConfiguration sees a non-null
        /// path.
        /// </summary>
        private void ConfigureLogging()
        {
            if (SelectedMode == null)
            {
                return;
            }

            var mode = SelectedMode.Option;
            if (LoggingFile?.FilePath == null)
            {
                mode = LoggingMode.Disabled;
            }

            // Skips the call when nothing would change, e.g. Continuous selected with no file
            // while the controller is already disabled.
            if (mode == LoggingMode.Disabled && _loggingController.Mode == LoggingMode.Disabled)
            {
                return;
            }

            switch (mode)
            {
                case LoggingMode.Disabled:
                    _loggingController.DisableLogging();
                    break;
                case LoggingMode.Continuous:
                    _loggingController.EnableLogging(GetLogConfiguration());
                    break;
                case LoggingMode.Frames:
                    // Frames and Time modes pass the current FrameCount or Time alongside the same
                    // configuration used by Continuous.
                    _loggingController.EnableLogging(FrameCount, GetLogConfiguration());
                    break;
                case LoggingMode.Time:
                    _loggingController.EnableLogging(Time, GetLogConfiguration());
                    break;
            }
        }

        /// <summary>
        /// Only reached from ConfigureLogging after the no-file case became Disabled, so
        /// LoggingFile is non-null here; always appends and always uses the SpatialCalibration log
        /// type.
        /// </summary>
        private LogConfiguration GetLogConfiguration()
        {
            return new LogConfiguration(LoggingFile.FilePath, OverwriteMode.Append, true, LogType.SpatialCalibration);
        }

        /// <summary>
        /// Receives errors from the progress notifier streams. Overwrite conflicts are answered by
        /// asking the user, and every other failure ends in a message box whose text depends on the
        /// LoggingException status.
        /// </summary>
        private void HandleLoggingError(Exception e)
        {
            var message = SPResource.GenericLogStatusError;
            if (e is OverwriteException overwrite)
            {
                // The user's answer is written back into the exception: Overwrite sets
                // OverwriteMode.OverwriteOnce, while Cancel or dismissing the lightbox sets
                // StopDataSource.
                UserInputProvider.MainDialogHost.LightboxLauncher.LaunchActionLightbox(lb =>
                                                                                       {
                                                                                           lb.Caption = SPResource.OverwriteLogFile;
                                                                                           lb.SetContent(SPResource.WouldYouLikeToOvewriteFilePrompt);
                                                                                           lb.AddAction(SPResource.Overwrite,
                                                                                                        vm => { overwrite.OverwriteMode = OverwriteMode.OverwriteOnce; });

                                                                                           lb.AddAction(SPResource.Cancel,
                                                                                                        _ =>
                                                                                                        {
                                                                                                            overwrite.StopDataSource = true;
                                                                                                        });
                                                                                           return Task.CompletedTask;
                                                                                       },
                                                                                       lb =>
                                                                                       {
                                                                                           if (lb.IsDismissed)
                                                                                           {
                                                                                               overwrite.StopDataSource = true;
                                                                                           }

                                                                                           return Task.CompletedTask;
                                                                                       }, UserInputPriority.System);
                // Marked handled right after launching the lightbox, and the early return skips
                // the message box, so an overwrite conflict never also shows the generic error.
                overwrite.Handled = true;
                return;
            }

            // Statuses not listed below, and exceptions of any other type, keep the generic error
            // text.
            if (e is LoggingException lex)
            {
                switch (lex.LogStatus)
                {
                    case LogStatus.NoFileName:
                        message = SPResource.NoFileNameLogStatusError;
                        break;
                    case LogStatus.InvalidFileName:
                        message = SPResource.InvalidFileNameLogStatusError;
                        break;
                    case LogStatus.ReadOnlyFile:
                        message = SPResource.ReadOnlyLogFileStatusError;
                        break;
                    case LogStatus.CorruptFile:
                        message = SPResource.CorruptLogFileStatusError;
                        break;
                    case LogStatus.FileInUse:
                        message = SPResource.FileInUseLogFileStatusError;
                        break;
                    case LogStatus.BadImage:
                        message = SPResource.BadImageLoggingStatusError;
                        break;
                }
            }

            UserInputProvider.MainDialogHost.MessageBox.Show(message, SPResource.LoggingError);
        }

        private void SetupLoggingController()
        {
            // Has no initial value, so IsLogging reads false until IsLoggingChange first emits.
            _isLogging = _loggingController.IsLoggingChange.ToProperty(this, x => x.IsLogging);
            // Pushes user mode choices to the controller. A selection passes when it differs from
            // the controller's mode, or when a logging mode is chosen with no file. When the
            // controller echoes a mode back through ModeChange and a file exists, the filter drops
            // it, so no reconfiguration loop forms.
            this.WhenAnyValue(x => x.SelectedMode)
                .ObserveOnTaskScheduler()
                .Where(m => m != null && (_loggingController.Mode != m.Option || m.Option != LoggingMode.Disabled && LoggingFile?.FilePath == null))
                .Subscribe(mode =>
                           {
                               // override behavior if there is currently no file selected
                               if (mode.Option != LoggingMode.Disabled)
                               {
                                   if (LoggingFile?.FilePath == null)
                                   {
                                       // Asks for a file first; if there is still no path
                                       // afterwards, the selection reverts to Disabled, which
                                       // re-enters this pipeline as a Disabled choice.
                                       ShowFileSelectionDialog();
                                       if (LoggingFile?.FilePath == null)
                                       {
                                           // file must still be null, bail
                                           SelectedMode = Modes[0];
                                           return;
                                       }
                                   }
                               }

                               ConfigureLogging();
                           })
                .DisposeWith(this);
            // Frame count and time edits are debounced and only reconfigure when they differ from
            // the controller's values, so values copied back from the controller's configuration
            // do not trigger another call.
            this.WhenAnyValue(x => x.FrameCount).DebounceUserInput().ObserveOnTaskScheduler().Where(fc => _loggingController.FrameCount != fc).Subscribe(_ => { ConfigureLogging(); })
                .DisposeWith(this);
            this.WhenAnyValue(x => x.Time).DebounceUserInput().ObserveOnTaskScheduler().Where(t => _loggingController.Time != t).Subscribe(_ => { ConfigureLogging(); })
                .DisposeWith(this);
            // Each new progress notifier gets its own subscription: values update Progress, an
            // error goes to HandleLoggingError, and completion resets Progress to 0.
            _loggingController.ProgressNotifierChange.Subscribe(n => { n.Subscribe(p => Progress = p, HandleLoggingError, () => Progress = 0); }).DisposeWith(this);
            // Must be subscribed before ModeChange below, because StartWith fills LoggingFile from
            // the current configuration first, so the initial mode check sees any existing file
            // path. An empty file name clears LoggingFile.
            _loggingController.CurrentConfigurationChange.StartWith(_loggingController.CurrentConfiguration).Subscribe(config =>
                                                                                                                      {
                                                                                                                          LoggingFile = !String.IsNullOrEmpty(config.FileName) ?
                                                                                                                                            new FileViewModel(config.FileName, FileSystem.Default, true) :
                                                                                                                                            null;
                                                                                                                          FrameCount = _loggingController.FrameCount;
                                                                                                                          Time = _loggingController.Time;
                                                                                                                      })
                                                .DisposeWith(this);
            // Mirrors the controller's mode into the selection. For example, with the controller
            // in Time mode and no file, the selection becomes Disabled; the SelectedMode pipeline
            // sees Disabled differ from Time, and ConfigureLogging calls DisableLogging.
            _loggingController.ModeChange.StartWith(_loggingController.Mode).Subscribe(m =>
                                                                                     {
                                                                                         if (m != LoggingMode.Disabled && LoggingFile?.FilePath == null)
                                                                                         {
                                                                                             SelectedMode = Modes[0];
                                                                                             return;
                                                                                         }

                                                                                         // FirstOrDefault yields null for a mode missing from
                                                                                         // Modes, and the SelectedMode filter ignores null.
                                                                                         SelectedMode = Modes.FirstOrDefault(x => x.Option == m);
                                                                                     }).DisposeWith(this);
        }

        /// <summary>
        /// Opens a save-file prompt configured by CsvFileBrowserConfigurer and
        /// NoPromptToOverwriteConfigurer, remembering the last location under the logging/browse
        /// setting path. Choosing a file replaces LoggingFile and reapplies the selected mode.
        /// </summary>
        private void ShowFileSelectionDialog()
        {
            UserInputProvider.PromptToSaveFile(file =>
                                               {
                                                   LoggingFile = new FileViewModel(file);
                                                   ConfigureLogging();
                                               }, new CsvFileBrowserConfigurer(), new NoPromptToOverwriteConfigurer(),
                                               new LastUsedFileBrowserSettings(_persisterSelector.AppSettings, _persisterSelector.FileSystem, EvsaLix.Configuration.SettingPath.Create("logging", "browse")));
        }
    }
}
