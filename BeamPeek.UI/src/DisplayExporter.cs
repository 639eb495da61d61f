/*
 * Implements the display-export contract by forwarding caustic and three-dimensional exports to
 * the two view models given to the constructor, each of which produces its bitmap asynchronously.
 * Frame-image and two-dimensional exports are not offered and throw NotSupportedException at once.
 * Apart from the two view model references, the methods shown keep no state of their own.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BeamPeek.UI.ViewModels;

namespace BeamPeek.UI
{
    public class DisplayExporter : EvsaLix.UI.IDisplayExporter
    {
        private const int OverlayMargin = 15;

        private static readonly Size OverlaySize = new Size(48, 48);

        private static readonly Brush OverlayBrush = Brushes.White;

        private CausticDisplayViewModel _causticDisplayViewModel;

        private BeamDisplay3DViewModel _beamDisplay3DViewModel;

        public DisplayExporter(CausticDisplayViewModel causticDisplayViewModel, BeamDisplay3DViewModel beamDisplay3DViewModel)
        {
            // Both view models are required, so a null argument fails when the exporter is built
            // rather than on the first export call.
            _causticDisplayViewModel = causticDisplayViewModel ?? throw new ArgumentNullException(nameof(causticDisplayViewModel));

            _beamDisplay3DViewModel = beamDisplay3DViewModel ?? throw new ArgumentNullException(nameof(beamDisplay3DViewModel));
        }

        public Task<BitmapSource> ExportCausticDisplay(EvsaLix.UI.DisplayExportOptions options) 
            => _causticDisplayViewModel.ExportDisplay(options);

        public Task<BitmapSource> ExportFrameImage(EvsaLix.UI.DisplayExportOptions options)
        {
            // Callers asking for a frame image get NotSupportedException synchronously, not a
            // faulted task.
            throw new NotSupportedException();
        }

        public Task<BitmapSource> ExportThreeDimensionalDisplay(EvsaLix.UI.DisplayExportOptions options) 
            => _beamDisplay3DViewModel.ExportDisplay(options);

        public Task<BitmapSource> ExportTwoDimensionalDisplay(EvsaLix.UI.DisplayExportOptions options)
        {
            // Same as frame images: two-dimensional export throws synchronously instead of
            // returning a faulted task.
            throw new NotSupportedException();
        }
    }
}
