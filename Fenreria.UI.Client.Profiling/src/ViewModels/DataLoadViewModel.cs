/*
 * Holds the options for loading frames from a data file. These are the file, its total frame count
 * and the buffer size, plus editable start frames, a frame count and flags. Frames are counted
 * from 1, and by default all frames are loaded and the setup is restored.
 */
using EvsaLix.UI.ViewModels;

namespace Fenreria.UI.Client.ViewModels
{
    public class DataLoadViewModel : ViewModelBase
    {
        public DataLoadViewModel(string file, int totalFrames, int bufferSize)
        {
            File = file;
            TotalFrames = totalFrames;
            BufferSize = bufferSize;
            BufferStartFrame = 1;
            LoadStartFrame = 1;
            // Set before LoadAllFrames so the stored count already equals the total. Example: 500
            // frames gives 500.
            LoadFrameCount = totalFrames;
            LoadAllFrames = true;
            RestoreSetup = true;
        }

        public int BufferSize { get; }

        private int _bufferStartFrame;

        public int BufferStartFrame
        {
            get => _bufferStartFrame;
            set => UpdateProperty(ref _bufferStartFrame, value);
        }

        public string File { get; }

        private bool _loadAllFrames;

        public bool LoadAllFrames
        {
            get => _loadAllFrames;
            set
            {
                // Turning this on also stores TotalFrames as the count. Example: total 500, count
                // 100, tick "all" gives a stored 500. Unticking later then shows 500, not 100.
                UpdateProperty(ref _loadAllFrames, value);
                if (value)
                {
                    LoadFrameCount = TotalFrames;
                }
            }
        }

        private int _loadFrameCount;

        public int LoadFrameCount
        {
            // While LoadAllFrames is on, the stored value is ignored and the total is reported.
            get => LoadAllFrames ? TotalFrames : _loadFrameCount;
            set => UpdateProperty(ref _loadFrameCount, value);
        }

        private int _loadStartFrame;

        public int LoadStartFrame
        {
            get => _loadStartFrame;
            set => UpdateProperty(ref _loadStartFrame, value);
        }

        private bool _resizeFrameBuffer;

        public bool ResizeFrameBuffer
        {
            get => _resizeFrameBuffer;
            set => UpdateProperty(ref _resizeFrameBuffer, value);
        }

        private bool _restoreSetup;

        public bool RestoreSetup
        {
            get => _restoreSetup;
            set => UpdateProperty(ref _restoreSetup, value);
        }

        public int TotalFrames { get; }
    }
}
