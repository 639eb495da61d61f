/*
 * Runs report generation for the UI: it asks for a save path, creates the report there behind an
 * indeterminate progress indicator, and then opens the file through the shell. The command can run
 * only while the generator's CanCreateReport is true, and that signal is observed on the UI
 * scheduler. The file dialog uses time-stamp prefixed names, asks before overwriting and uses the
 * settings under runExport/browse. A partial report brings up a lightbox where Continue opens the
 * file and Cancel deletes it. Other failures are logged and shown as an I/O, report or generic
 * error message.
 */
using System;
using System.Threading.Tasks;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Images;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using ReactiveUI;

namespace EvsaLix.UI.Report
{
    public class ReportViewModel : ViewModelBase
    {
        private readonly IPersisterSelector _persisterSelector;
        private readonly IProcessExecutor _processExecutor;
        private readonly IReportGenerator _reportGenerator;

        public ReportViewModel(
            IReportGenerator reportGenerator,
            IPersisterSelector persisterSelector,
            IProcessExecutor processExecutor)
        {
            _persisterSelector = persisterSelector ?? throw new ArgumentNullException(nameof(persisterSelector));
            _processExecutor = processExecutor ?? throw new ArgumentNullException(nameof(processExecutor));
            _reportGenerator = reportGenerator ?? throw new ArgumentNullException(nameof(reportGenerator));

            // The lambda passes reportGenerator, which was already null-checked above.
            GenerateReportCommand = ReactiveCommand.CreateFromTask(
                async () => await GenerateReport().ConfigureAwait(false),
                reportGenerator.CanCreateReport.ObserveOnUIScheduler());
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> GenerateReportCommand { get; }

        private async Task GenerateReport()
        {
            // OnFileSelected is passed as the callback, so generation starts only once a file path
            // has been chosen.
            await UserInputProvider.PromptToSaveFileAsync(
                OnFileSelected,
                new ReportFileBrowserConfigurer(),
                new PromptToOverwriteConfigurer(),
                new TimeStampPrefixFileBrowserSettings(
                    _persisterSelector.AppSettings,
                    _persisterSelector.FileSystem,
                    SettingPath.Create("runExport", "browse"),
                    SPResource.ReportFileNamePrefix)).ConfigureAwait(false);
        }

        private void OpenReport(string reportPath)
        {
            // Uses shell execution with a shown window, so the report path itself is started
            // rather than a specific program.
            _processExecutor.Start(
                new ExecutableProcess(reportPath),
                args =>
                {
                    args.UseShellExecute = true;
                    args.ShowWindow = true;
                });
        }

        /// <summary>
        /// Because this is async void, no exception can reach a caller, so every failure is caught
        /// here. Catch clauses are tried in order, with PartialReportException first and Exception
        /// last.
        /// </summary>
        private async void OnFileSelected(string filePath)
        {
            try
            {
                var reportPath = filePath;

                await UserInputProvider.ShowIndeterminateProgressAsync(
                    $"{SPResource.GeneratingReport}...",
                    () => _reportGenerator.CreateReport(reportPath)).ConfigureAwait(false);

                // Reached only when CreateReport finished without throwing.
                OpenReport(reportPath);
            }
            catch (PartialReportException ex)
            {
                // The first callback builds the dialog; the second acts on the user's choice after
                // it closes.
                await LightboxLauncher.LaunchActionLightbox(
                    lb =>
                    {
                        // An inner GraphicsException adds the image export failure text to the
                        // message; any other cause formats the message with an empty string.
                        var message = ex.InnerException is GraphicsException
                            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, SPResource.PartialReportMessageFormat, SPResource.ReportImageExportFailureMessage).ExpandResource()
                            : string.Format(System.Globalization.CultureInfo.CurrentCulture, SPResource.PartialReportMessageFormat, string.Empty).ExpandResource();

                        lb.SetContent(message);
                        lb.AddAction(SPResource.Continue);
                        // Cancel is the dismissing action, which the next callback detects through
                        // IsDismissed.
                        lb.AddAction(SPResource.Cancel, dismissAction: true);
                        return Task.CompletedTask;
                    },
                    lb =>
                    {
                        // On Cancel the partial file is deleted if it exists. A delete failure is
                        // only logged, so the lightbox still completes.
                        if (lb.IsDismissed)
                        {
                            try
                            {
                                if (_persisterSelector.FileSystem.File.Exists(filePath))
                                {
                                    _persisterSelector.FileSystem.File.Delete(filePath);
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e, "Failed to delete the partial report.");
                            }

                            return Task.CompletedTask;
                        }

                        // Continue opens the partial report as it stands.
                        OpenReport(filePath);

                        return Task.CompletedTask;
                    }).ConfigureAwait(false);
            }
            catch (System.IO.IOException ioEx)
            {
                Logger.Error(ioEx, "Failed to generate a report");
                // I/O failures get a friendlier message built from the exception.
                await UserInputProvider.ShowFriendlyIOErrorMessage(SPResource.ReportGenerationErrorMessage, ioEx).ConfigureAwait(false);
            }
            catch (ReportException rex)
            {
                Logger.Error(rex, "Failed to generate a report");
                // A ReportException's own message is shown to the user.
                await UserInputProvider.MainDialogHost.MessageBox.ShowAsync(rex.Message, string.Empty, choices: MessageBoxChoices.OK, icon: MessageBoxIcon.Error).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to generate a report");
                await UserInputProvider.MainDialogHost.MessageBox.ShowAsync(SPResource.ReportGenerationErrorMessage, string.Empty, choices: MessageBoxChoices.OK, icon: MessageBoxIcon.Error).ConfigureAwait(false);
            }
        }
    }
}
