/*
 * Turns connection-related exceptions into user-facing dialogs. HandleError tries a chain of
 * private handlers, each receiving the exception cast with as, so a handler gets null and returns
 * false when the type does not match. The first handler that returns true ends the chain. Messages
 * are shown through the input provider's main dialog host without being awaited, so HandleError
 * returns before the user responds. Only the console-service-not-running case offers an action:
 * restarting the service and then running the caller's retry.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using EvsaLix.UI;
using EvsaLix.UI.Icons;
using EvsaLix.UI.UserInput;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;

namespace Fenreria.UI.Client.Controllers
{
    public class ConsoleExceptionHandler
    {
        /// <summary>
        /// The order of the checks matters: because as also accepts derived types, an exception
        /// whose type derives from an earlier-checked type is claimed by that earlier handler.
        /// retryAction is used only on the console-service-not-running path.
        /// </summary>
        public void HandleError(Exception exception, IUserInputProvider inputProvider, Action retryAction = null)
        {
            if(HandleInUseError(exception as CameraInUseException, inputProvider))
            {
                return;
            }

            if(HandleDataServerMismatchError(exception as DataServerMismatchException, inputProvider))
            {
                return;
            }

            if(HandleConsoleServiceUnavailableError(exception as ConsoleServiceUnavailableException, inputProvider))
            {
                return;
            }

            if(HandleConsoleServiceNotRunningError(exception as ConsoleServiceNotRunningException, inputProvider,
                retryAction))
            {
                return;
            }

            if(HandleInvalidDataSourceError(exception as InvalidDataSourceException, inputProvider))
            {
                return;
            }

            if(HandleUnreachableError(exception as CameraUnreachableException, inputProvider))
            {
                return;
            }

            // Fallback for unmatched exceptions, including an InvalidDataSourceException whose
            // message matches none of the known texts. It shows the generic connect-error text
            // followed by the exception's own message.
            var error = SPResource.UnknownConnectErrorFormat + " " + exception.Message;
            inputProvider.MainDialogHost.MessageBox.ShowAsync(error, SPResource.ConnectionError,
                    MessageBoxChoices.OK, MessageBoxIcon.Error)
                         .Forget();
        }

        /// <summary>
        /// Uses the same in-use message format as HandleInUseError, but fills it with the
        /// application name carried by the exception rather than a mapped resource.
        /// </summary>
        private bool HandleDataServerMismatchError(DataServerMismatchException ex, IUserInputProvider inputProvider)
        {
            if(ex == null)
            {
                return false;
            }

            inputProvider.MainDialogHost.MessageBox
                         .ShowAsync(string.Format(SPResource.DataSourceInUseMessageFormat,
                                 ex.ApplicationName),
                             SPResource.ConnectionError,
                             MessageBoxChoices.OK,
                             MessageBoxIcon.Error).Forget();
            return true;
        }

        /// <summary>
        /// Matches on message text. The first two phrases are compared case-insensitively and lead
        /// to the service-not-installed message. The third uses plain Contains, so its case must
        /// match exactly. Any other message returns false and falls on to the remaining checks.
        /// </summary>
        private bool HandleInvalidDataSourceError(InvalidDataSourceException ex, IUserInputProvider inputProvider)
        {
            if(ex == null)
            {
                return false;
            }

            if(ex.Message.CaseInsensitiveContains("Unable to find version") ||
               ex.Message.CaseInsensitiveContains("product app root"))
            {
                inputProvider.MainDialogHost.MessageBox
                             .ShowAsync(SPResource.ServiceNotInstalledErrorMessage,
                                 SPResource.ServiceUnavailable,
                                 MessageBoxChoices.OK,
                                 MessageBoxIcon.Error).Forget();
                return true;
            }

            if(ex.Message.Contains("data server could not be provided"))
            {
                inputProvider.MainDialogHost.MessageBox
                             .ShowAsync(SPResource.InvalidDataSourceSeveralTriesFailureMessage,
                                 SPResource.ServiceUnavailable,
                                 MessageBoxChoices.OK,
                                 MessageBoxIcon.Error).Forget();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always claims the exception and returns true at once. The prompt and the restart run on
        /// a thread-pool task whose completion is not observed.
        /// </summary>
        private bool HandleConsoleServiceNotRunningError(ConsoleServiceNotRunningException ex, IUserInputProvider inputProvider
            , Action retryAction)
        {
            if(ex == null)
            {
                return false;
            }

            Task.Run(async () =>
                    {
                        // Stays false unless the Enable action's callback runs; the Cancel action
                        // has no callback, so choosing it skips the restart.
                        var enableService = false;
                        await inputProvider.MainDialogHost.LightboxLauncher
                                           .LaunchActionLightbox(lb =>
                                                                 {
                                                                     lb.Caption = SPResource.ServiceUnavailable;
                                                                     lb.SetContent(SPResource
                                                                         .ConsoleServiceNotRunningPrompt);
                                                                     lb.AddAction(SPResource.Enable, _ =>
                                                                                                     {
                                                                                                         enableService =
                                                                                                             true;
                                                                                                     },
                                                                         true, false, ActionIcons.Elevate);
                                                                     lb.AddAction(SPResource.Cancel, false, false);
                                                                     return Task.CompletedTask;
                                                                 })
                                           .ConfigureAwait(false);
                        if(enableService)
                        {
                            try
                            {
                                // If the returned status still reports the service as not running,
                                // the restart-failed message is shown. The retry below is queued
                                // after that message's task completes, whether or not the service
                                // came up.
                                var status = ConsoleServiceHelper.RestartConsoleService();
                                if(!status.IsServiceRunning)
                                {
                                    await inputProvider
                                        .MainDialogHost.MessageBox
                                        .ShowAsync(SPResource.ConsoleServiceRestartFailedMessage,
                                            SPResource.ServiceUnavailable,
                                            MessageBoxChoices.OK,
                                            MessageBoxIcon.Error);
                                }

                                if(retryAction != null)
                                {
                                    // The retry runs on its own thread-pool task and is not
                                    // awaited, so its failures are not caught here.
                                    Task.Run(retryAction).Forget();
                                }
                            }
                            catch(FileNotFoundException)
                            {
                                // A FileNotFoundException from the restart is reported as the
                                // service not being installed; the catch-all below reports any
                                // other failure as a failed restart.
                                await inputProvider
                                    .MainDialogHost.MessageBox
                                    .ShowAsync(SPResource.ServiceNotInstalledErrorMessage,
                                        SPResource.ServiceUnavailable,
                                        MessageBoxChoices.OK,
                                        MessageBoxIcon.Error);
                            }
                            catch(Exception)
                            {
                                await inputProvider
                                    .MainDialogHost.MessageBox
                                    .ShowAsync(SPResource.ConsoleServiceRestartFailedMessage,
                                        SPResource.ServiceUnavailable,
                                        MessageBoxChoices.OK,
                                        MessageBoxIcon.Error);
                            }
                        }
                    })
                    .Forget();

            return true;
        }

        /// <summary>
        /// Reports an unavailable console service with the same not-installed message used for the
        /// version-lookup failures.
        /// </summary>
        private bool HandleConsoleServiceUnavailableError(ConsoleServiceUnavailableException ex, IUserInputProvider inputProvider)
        {
            if(ex == null)
            {
                return false;
            }

            inputProvider
                .MainDialogHost.MessageBox
                .ShowAsync(SPResource.ServiceNotInstalledErrorMessage, SPResource.ServiceUnavailable,
                    MessageBoxChoices.OK,
                    MessageBoxIcon.Error)
                .Forget();
            return true;
        }

        private bool HandleInUseError(CameraInUseException ex, IUserInputProvider inputProvider)
        {
            if(ex == null)
            {
                return false;
            }

            string message;
            // Maps the application holding the data source to a display-name resource, and any
            // application type not listed gets the unknown-application text. The chosen name is
            // then formatted into the in-use message.
            switch(ex.InUseApplication)
            {
                case EvsaLix.Application.ApplicationTypes.BeamGage:
                    message = SPResource.BeamGageStandard;
                    break;
                case EvsaLix.Application.ApplicationTypes.BeamGagePro:
                    message = SPResource.BeamGageProfessional;
                    break;
                case EvsaLix.Application.ApplicationTypes.BeamMic:
                    message = SPResource.BeamMic;
                    break;
                case EvsaLix.Application.ApplicationTypes.ModeCheck:
                    message = SPResource.ModeCheck;
                    break;
                case EvsaLix.Application.ApplicationTypes.LBPSeries:
                    message = SPResource.LBP2Series;
                    break;
                case EvsaLix.Application.ApplicationTypes.BeamWatch:
                    message = SPResource.BeamWatch;
                    break;
                case EvsaLix.Application.ApplicationTypes.BeamSquared:
                    message = SPResource.BeamSquared;
                    break;
                default:
                    message = SPResource.UnknownApplication;
                    break;
            }

            inputProvider.MainDialogHost.MessageBox
                         .ShowAsync(string.Format(SPResource.DataSourceInUseMessageFormat, message),
                             SPResource.ConnectionError,
                             MessageBoxChoices.OK,
                             MessageBoxIcon.Error).Forget();
            return true;
        }

        private bool HandleUnreachableError(CameraUnreachableException ex, IUserInputProvider inputProvider)
        {
            if(ex == null)
            {
                return false;
            }

            // The exception's own message is shown unchanged as the dialog text.
            inputProvider.MainDialogHost.MessageBox
                         .ShowAsync(ex.Message,
                             SPResource.ConnectionError,
                             MessageBoxChoices.OK,
                             MessageBoxIcon.Error).Forget();
            return true;
        }
    }
}
