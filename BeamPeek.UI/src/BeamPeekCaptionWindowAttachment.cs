/*
 * Keeps the main window caption in step with the data file in use. Opening a file sets the caption
 * to its shortened file name. The caption is cleared on attach, when a run stops, and when a
 * device becomes connected. Run and device changes arrive through router objects that are
 * registered as callbacks on the run manager and the connector. Events can arrive before
 * AttachToWindow supplies the shell, so every caption update checks for a null shell and does
 * nothing until then.
 */
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.ResultEngine;
using BeamPeekCommon.Routers;
using EvsaLix.Extensions;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.Views;
using Fenreria.TreePattern.Interfaces;
using System;
using System.IO;

namespace BeamPeek.UI
{
    /// <summary>window attachment to capture caption filename to view the file directory
    /// </summary>
    public class BeamPeekCaptionWindowAttachment : DisposableBase, IWindowAttachment
    {

        private IShell _shell;

        public BeamPeekCaptionWindowAttachment(IBeamPeekRunManager bpRunManager,
            IBeamPeekConnector beamPeekConnector, IFileOperationHandler bpFileOperatorHandler)
        {
            if (bpRunManager == null)
            {
                throw new ArgumentNullException(nameof(bpRunManager));
            }

            // The router is registered through a cast to ISupportServerChange, which throws if the
            // run manager does not implement it. A false return from AddCallback aborts
            // construction.
            var RunManagerCallback = new BeamPeekRunManagerRouter();

            if (!((ISupportServerChange)bpRunManager).AddCallback(RunManagerCallback))
            {
                throw new InvalidOperationException("BeamPeekCaptionWindowAttachment could not add call back to IBeamPeekRunManager");
            }
            // The handler is attached only after registration succeeds.
            RunManagerCallback.RunStatusChange += OnRunStatusChanges;

            // The connector is checked after the run manager callback has already been added.
            if (beamPeekConnector == null)
            {
                throw new InvalidOperationException("BeamPeekCaptionWindowAttachment cannot locate IBeamPeekConnector");
            }

            var ConnectedCallback = new ConnectedDeviceChangeRouter();
            if (!((ISupportServerChange)beamPeekConnector).AddCallback(ConnectedCallback))
            {
                throw new InvalidOperationException("Couldn't add callback to IBeamPeekConnector");
            }
            ConnectedCallback.ConnectedDeviceChanged += OnConnectedDeviceChanges;

            if (bpFileOperatorHandler == null)
            {
                throw new ArgumentNullException(nameof(bpFileOperatorHandler), $"{nameof(BeamPeekCaptionWindowAttachment)} recieved null arguement");
            }
            bpFileOperatorHandler = bpFileOperatorHandler ?? throw new InvalidOperationException("BeamPeekCaptionWindowAttachment cannot locate IFileOperationHandler");
            // The Opened subscription is tied to this attachment's lifetime through DisposeWith.
            bpFileOperatorHandler.Opened.Subscribe(UpdateCaptionForFileName).DisposeWith(this);
        }

        public void AttachToWindow(IShell shell)
        {
            _shell = shell ?? throw new ArgumentNullException(nameof(shell));

            // Attaching always starts from a cleared caption, even if a file was opened earlier.
            ResetCaption();
        }

        /// <summary>
        /// Method handles the data acquisition status changes
        /// </summary>
        /// <param name="sender"></param>
        private void OnRunStatusChanges(object sender)
        {
            // Senders that are not run managers are ignored, and only the NotRunning status clears
            // the caption.
            if (!(sender is IBeamPeekRunManager BPrunMng))
            {
                return;
            }
            if (BPrunMng.Status == RunStatus.NotRunning)
            {
                ResetCaption();
            }
        }

        private void OnConnectedDeviceChanges(object sender)
        {
            // Unlike the run handler, a sender of the wrong type here throws instead of being
            // ignored.
            if (!(sender is IBeamPeekConnector beamPeekConnector))
            {
                throw new InvalidOperationException("Sender was supposed to be IBeamPeekConnector");
            }
            // The caption is cleared only when a device is present; a change to no device leaves
            // it unchanged.
            if (beamPeekConnector.ConnectedDevice != null)
            {
                ResetCaption();
            }
        }

        private void ResetCaption()
        {
            if (_shell != null)
            {
                _shell.SetCaption(null);
            }
        }

        private void UpdateCaptionForFileName(string filePath)
        {
            // Only the last path segment is shown, so "C:\runs\beam01.dat" becomes "beam01.dat",
            // which is then shortened with a limit of 35.
            var fileName = Path.GetFileName(filePath);
            _shell?.SetCaption(PathDisplay.ShortenPathForDisplay(fileName, 35));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
