/*
 * Exposes the current raw frame format and a stream that reports each change to it.
 */
using Fenreria.Interfaces;
using System;

namespace Fenreria.UI.Client.Controllers
{
    public interface IFrameFormatController
    {
        IRawFrameFormat CurrentFormat { get; }

        IObservable<IRawFrameFormat> FormatChange { get; }
    }
}
