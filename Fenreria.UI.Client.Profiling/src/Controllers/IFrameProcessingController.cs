/*
 * Switches frame processing on and off and sets summing or averaging over a frame count. Each
 * count and the enabled flag can be read and observed. The enable methods take the count to use,
 * and the disable methods take none.
 */
using EvsaLix.Extensions.ValueTypes;
using System;

namespace Fenreria.UI.Client.Controllers
{
    public interface IFrameProcessingController
    {
        IObservable<FrameCount> FrameSummingCountChanged { get; }

        IObservable<FrameCount> FrameAveragingCountChanged { get; }

        FrameCount FrameSummingCount { get; }

        FrameCount FrameAveragingCount { get; }

        bool IsProcessingEnabled { get; }

        IObservable<bool> IsProcessingEnabledChange { get; }

        void DisableFrameAveraging();

        void DisableFrameProcessing();

        void DisableFrameSumming();

        void EnableFrameAveraging(FrameCount frameCount);

        void EnableFrameProcessing();

        void EnableFrameSumming(FrameCount frameCount);
    }

}
