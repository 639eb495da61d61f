/*
 * Holds the options for saving buffered frames to a file, with the file and buffer size fixed at
 * construction and the other settings changed through UpdateProperty.
 */
using EvsaLix.UI.ViewModels;

namespace Fenreria.UI.Client.ViewModels
{
    public class DataSaveViewModel : ViewModelBase
    {
        private int _bufferStartFrame;
        private bool _saveAllFrames;
        private int _saveFrameCount;

        public DataSaveViewModel(string file, int bufferSize)
        {
            File = file;
            BufferSize = bufferSize;
            // Runs after BufferSize is assigned, so the setter copies the real buffer size into
            // SaveFrameCount.
            SaveAllFrames = true;
            BufferStartFrame = 1;
        }

        public int BufferSize { get; }

        public int BufferStartFrame
        {
            get => _bufferStartFrame;
            set => UpdateProperty(ref _bufferStartFrame, value);
        }

        public string File { get; }

        public bool SaveAllFrames
        {
            get => _saveAllFrames;
            set
            {
                // Setting the flag to either true or false resets SaveFrameCount to BufferSize, so
                // a buffer of 500 gives a count of 500.
                UpdateProperty(ref _saveAllFrames, value);
                SaveFrameCount = BufferSize;
            }
        }

        public int SaveFrameCount
        {
            get => _saveFrameCount;
            set => UpdateProperty(ref _saveFrameCount, value);
        }
    }
}
