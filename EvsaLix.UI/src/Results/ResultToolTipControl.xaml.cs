using System.Windows.Controls;

namespace EvsaLix.UI.Results {
    /// <summary>
    ///     Interaction logic for ResultToolTipControl.xaml
    /// </summary>
    public partial class ResultToolTipControl : UserControl {
        public ResultToolTipControl() {
            InitializeComponent();
        }
    }
}
