/*
 * Offers two commands on the frame the capture controller currently points at: one exports that
 * frame's data to an LZW-compressed TIFF, and one imports a TIFF file's bytes into that frame.
 * Each command is enabled from a stream of frame-number changes. Export renders the frame to a
 * bitmap before saving it. Import skips decoding: it writes the raw file bytes into the frame's
 * persisted state and then dispatches the frame again.
 */
using System;
using System.IO;
using System.Reactive;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Windows.Media.Imaging;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using EvsaLix.Results;
using ReactiveUI;
using Fenreria.Interfaces;
using Fenreria.Shared;
using Fenreria.UI.Client.Controllers;
using EvsaLix.UI.ViewModels;

namespace Fenreria.UI.Client.ViewModels
{
    public class FrameDataViewModel : ViewModelBase
    {
        public FrameDataViewModel(
            IFrameCaptureController frameCaptureController,
            IPersisterSelector persisterSelector)
        {
            // Export is enabled only while the current frame number is above zero and that
            // buffered frame reports data; a missing frame counts as no data. Import needs only the
            // frame, since importing is how an empty frame gets data.
            IObservable<bool> canExport =
                frameCaptureController.CurrentFrameNumberChange
                    .StartWith(frameCaptureController.CurrentFrameNumber)
                    .Select(n => n > 0 && (frameCaptureController.GetFrameFromBuffer(n)?.HasData ?? false));
            // StartWith seeds both streams with the current frame number, so the commands have the
            // right enabled state before the first change event.
            IObservable<bool> canImport =
                frameCaptureController.CurrentFrameNumberChange
                    .StartWith(frameCaptureController.CurrentFrameNumber)
                    .Select(n => n > 0 && frameCaptureController.GetFrameFromBuffer(n) != null);

            // Can-execute values are moved onto the UI scheduler before the command sees them, and
            // DisposeWith ties each command's lifetime to this view model.
            ExportToTiffCommand = ReactiveCommand.CreateFromTask(
                    async () => await ExportFrameDataAsTiff(frameCaptureController, persisterSelector),
                    canExport.ObserveOnUIScheduler())
                .DisposeWith(this);

            ImportFromTiffCommand = ReactiveCommand.CreateFromTask(
                    async () => await ImportFrameDataFromTiff(frameCaptureController, persisterSelector),
                    canImport.ObserveOnUIScheduler())
                .DisposeWith(this);
        }

        public ReactiveCommand<Unit, Unit> ExportToTiffCommand { get; }
        public ReactiveCommand<Unit, Unit> ImportFromTiffCommand { get; }

        private async Task ExportFrameDataAsTiff(IFrameCaptureController frameCaptureController, IPersisterSelector persisterSelector)
        {
            await UserInputProvider.PromptToSaveFileAsync(
                filePath =>
                {
                    // The frame is looked up again once a path is chosen, because the current
                    // frame can change while the dialog is open. The enablement check alone
                    // therefore does not guarantee that there is data to save.
                    var frame = frameCaptureController.GetFrameFromBuffer(frameCaptureController.CurrentFrameNumber);
                    if (frame == null || !frame.HasData)
                    {
                        UserInputProvider.MainDialogHost.MessageBox.Show("The frame doesn't have any data");
                        return;
                    }

                    // The frame is drawn into a bitmap, and that bitmap, not the stored bytes, is
                    // written to the chosen path.
                    frame.FillBitmapWithFrame().SaveAsTiff(filePath, TiffCompressOption.Lzw);
                },
                new TiffFileBrowserConfigurer(),
                new PromptToOverwriteConfigurer(),
                new SimplePrefixFileBrowserSettings(
                    persisterSelector.AppSettings,
                    persisterSelector.FileSystem,
                    SettingPath.Create("frameData"), $"FrameData-{frameCaptureController.CurrentFrameNumber}"));
        }

        private async Task ImportFrameDataFromTiff(IFrameCaptureController frameCaptureController,
            IPersisterSelector persisterSelector)
        {
            await UserInputProvider.PromptToOpenFileAsync(
                filePath =>
                {
                    var frame = frameCaptureController.GetFrameFromBuffer(frameCaptureController.CurrentFrameNumber);
                    if (frame == null)
                    {
                        UserInputProvider.MainDialogHost.MessageBox
                            .Show("The frame isn't available to import data into.");
                        return;
                    }

                    // The state is read, changed and written back as a whole. Keys are the enum
                    // member names, and Data receives the file's bytes exactly as read, tagged by
                    // DataType as a TIFF file image.
                    var frameState = ((IPersistent)frame).GetState();
                    frameState[FrameState.Data.ToString()] = File.ReadAllBytes(filePath);
                    frameState[FrameState.DataType.ToString()] = FrameDataType.TiffFileImage;
                    ((IPersistent)frame).SetState(frameState);

                    // Dispatch comes after SetState, so the dispatched frame already holds the
                    // imported bytes.
                    frameCaptureController.DispatchFrame(frameCaptureController.CurrentFrameNumber);
                },
                new TiffFileBrowserConfigurer(),
                new FileBrowserSettings(
                    persisterSelector.AppSettings,
                    persisterSelector.FileSystem,
                    SettingPath.Create("frameData")));
        }
    }
}
