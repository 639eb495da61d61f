/*
 * Code-behind for the device selection view. Whenever its view model is replaced, it sets the
 * device list cursor from that model's enumeration flag.
 */
using BeamPeek.UI.ViewModels;
using DevExpress.Xpf.Bars;
using EvsaLix.UI.Views;
using System.Windows;
using System.Windows.Input;

namespace BeamPeek.UI.Source.Views
{
    /// <summary>
    /// Interaction logic for DeviceSelectionView.xaml
    /// </summary>
    public partial class DeviceSelectionView : ViewBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceSelectionView()
        {
            InitializeComponent();
        }
        protected override void OnViewModelChanged()
        {
            base.OnViewModelChanged();
            if (CurrentViewModel is DeviceSelectionViewModel lbvm)
            {
                // Shows the wait cursor if enumeration is running when the model is assigned, and
                // the normal arrow otherwise.
                DeviceList.Cursor = lbvm.EnumeratingDevices ? System.Windows.Input.Cursors.Wait : System.Windows.Input.Cursors.Arrow;
            }
        }
    }
}
