/*
 * Exposes the visibility of the three-dimensional beam display and exports its image through an
 * exporter registered with AttachExportable. ExportDisplay makes a hidden display visible for the
 * length of the export and hides it again afterwards.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using EvsaLix.Extensions;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using ReactiveUI;

namespace EvsaLix.UI.BeamDisplay
{
    public class ThreeDimensionalBeamDisplayViewModel : ViewModelBase, IVisibleAware
    {
        private IImageExportable _displayExporter;

        private bool _isVisible;

        public bool IsVisible 
        { 
            get => _isVisible; 
            set => UpdateProperty(ref _isVisible, value);
        }

        /// <summary>
        /// WhenAnyValue emits the current value on subscription and then each change.
        /// </summary>
        public IObservable<bool> VisibleChange => this.WhenAnyValue(x => x.IsVisible);

        public void AttachExportable(IImageExportable imageExporter)
        {
            _displayExporter = imageExporter;
        }

        public async Task<BitmapSource> ExportDisplay(DisplayExportOptions options)
        {
            var hide = false;
            try
            {
                if (!IsVisible)
                {
                    hide = true;
                    IsVisible = true;
                }

                // Waits up to ten seconds for AttachExportable to supply an exporter. The check
                // below returns null when the wait ends without one.
                await AsyncSpinWait.SpinUntil(() => _displayExporter != null, timeout: TimeSpan.FromSeconds(10)).ConfigureAwait(false);

                if (_displayExporter == null)
                {
                    return null;
                }

                return await _displayExporter.ExportImage(options).ConfigureAwait(false);
            }
            finally
            {
                // Undoes only the visibility this call set, and runs on success, on a null result
                // and on an exception alike.
                if (hide)
                {
                    IsVisible = false;
                }
            }
        }
    }
}
