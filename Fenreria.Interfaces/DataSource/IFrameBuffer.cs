using System.Collections.Generic;

namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// The frames kept from the data source, numbered from 1. New frames go to the next slot that
    /// is not write protected; protected frames stay until protection is released.
    /// </summary>
    public interface IFrameBuffer
    {
        /// <summary>
        /// The number of slots; it never drops below the protected frames plus one free slot.
        /// </summary>
        int NumFrames { get; set; }

        /// <summary>
        /// The number of the slot that holds the newest frame.
        /// </summary>
        int CurrentFrameNum { get; }

        IFrame GetFrame(int frameNum);

        /// <summary>
        /// True protects the current frame.
        /// </summary>
        bool WriteProtectOn { get; set; }

        /// <summary>
        /// True protects every frame that has data, false releases them all.
        /// </summary>
        bool WriteProtectAllOn { get; set; }

        /// <summary>
        /// The numbers of the protected slots.
        /// </summary>
        IList<int> WriteProtectList { get; }

        /// <summary>
        /// Releases the slot's protection.
        /// </summary>
        void ReleaseWriteProtect(int frameNum);
    }
}
