/*
 * View-model state for chart options: three boolean flags, each kept in a backing field and set
 * through UpdateProperty, plus a reset command source that can only be assigned inside this class.
 */
using EvsaLix.UI.ViewModels;
using DevExpress.Xpf.Bars;

namespace EvsaLix.UI.Charts
{
    public class ChartPropertiesViewModel : ViewModelBase
    {
        private bool _frameCount;

        private bool _isEnabled;

        private bool _resetOnCaptureEnabled;

        public bool FrameCount
        {
            get => _frameCount;
            set => UpdateProperty(ref _frameCount, value);
        }

        /// <summary>
        /// new hides the base class member with a separately stored flag.
        /// </summary>
        public new bool IsEnabled
        {
            get => _isEnabled;
            set => UpdateProperty(ref _isEnabled, value);
        }

        public ICommandSourceService ResetCommand { get; private set; }

        public bool ResetOnCaptureEnabled
        {
            get => _resetOnCaptureEnabled;
            set => UpdateProperty(ref _resetOnCaptureEnabled, value);
        }
    }
}
