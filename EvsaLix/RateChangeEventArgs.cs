/*
 * Carries the Rate an IProcessingRate reports through ProcessingRateChanged.
 */
using System;

namespace EvsaLix
{
    public class RateChangeEventArgs : EventArgs
    {
        public RateChangeEventArgs(Rate rate) => Rate = rate;

        public Rate Rate { get; }
    }
}
