using System.Windows.Controls;

namespace BeamPeek.UI.Controls
{
    /// <summary>
    /// Interaction logic for RunControl.xaml
    /// </summary>
    public partial class RunControl : UserControl
    {
        public RunControl()
        {
            // Builds the two ButtonField children declared in RunControl.xaml; must run first.
            this.InitializeComponent();
        }
    }
}
