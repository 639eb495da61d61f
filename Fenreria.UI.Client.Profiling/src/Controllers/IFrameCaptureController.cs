/*
 * Controls frame capture into a buffer and access to the frames held there. Buffered size, rate,
 * current frame number, buffer size and capture state each come with a change stream. Frames can
 * be fetched from the buffer, dispatched either by number or as a frame object, and locked or
 * unlocked by frame number.
 */
using EvsaLix.Extensions.ValueTypes;
using Fenreria.Interfaces;
using System;
using System.Collections.Generic;

namespace Fenreria.UI.Client.Controllers
{
    public interface IFrameCaptureController
    {
        ulong BufferedFrameSize { get; }

        IObservable<ulong> BufferedFrameSizeChange { get; }

        int CaptureRate { get; }

        IObservable<int> CaptureRateChange { get; }

        int CurrentFrameNumber { get; }

        IObservable<int> CurrentFrameNumberChange { get; }

        /// <summary>
        /// Buffer size is the only settable property here; the capture count goes through
        /// SetFrameCaptureCount.
        /// </summary>
        int FrameBufferSize { get; set; }

        IObservable<int> FrameBufferSizeChange { get; }

        bool IsCapturing { get; }

        IObservable<bool> IsCapturingChange { get; }

        IList<int> LockedFrames { get; }

        bool BufferHasData { get; }

        /// <summary>
        /// One overload takes a buffer frame number, the other a frame object.
        /// </summary>
        void DispatchFrame(int frameNumber);

        void DispatchFrame(IFrame frame);

        IFrame GetFrameFromBuffer(int frameNumber);

        IFrame GetFrameFromBufferForLoad(int frameNumber);

        void LockFrame(int frameNumber);

        void UnlockFrame(int frameNumber);

        void SetFrameCaptureCount(FrameCount frameCount);

        FrameCount FrameCaptureCount { get; }

        IObservable<FrameCount> FrameCaptureCountChange { get; }

        void LockAllFrames();
    }
}
