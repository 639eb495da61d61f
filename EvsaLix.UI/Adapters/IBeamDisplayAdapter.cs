using System;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.Results.Translation;
using EvsaLix.UI.BeamDisplay;

namespace EvsaLix.UI.Adapters
{
    /// <summary>
    /// The source of a beam display: frames to show, the cursor, the apertures, and the readout at
    /// a point. It delivers only while subscribed.
    /// </summary>
    public interface IBeamDisplayAdapter : ISubscribable, IAsyncSubscribable
    {
        /// <summary>
        /// The last frame delivered, or null before the first one.
        /// </summary>
        FrameDisplay CurrentFrame { get; }

        IObservable<FrameDisplay> FrameChanged { get; }

        /// <summary>
        /// Fires after a frame and what goes with it (offset, cursor) have been published.
        /// </summary>
        IObservable<Unit> ProcessingFinished { get; }

        Point CursorPosition { get; }

        IObservable<Point> CursorPositionChanged { get; }

        IObservable<BeamDisplayApertureOverlay> AutoApertureChanged { get; }

        /// <summary>
        /// Translates pixel values into the intensity units.
        /// </summary>
        IPETranslator Translator { get; }

        new Task Subscribe();

        new Task Unsubscribe();

        PositionalIntensity GetIntensityAtPosition(Point? position);

        /// <summary>
        /// Moves the cursor to a point in frame coordinates; null leaves it where it is.
        /// </summary>
        void OverrideCursorPosition(Point? value);

        /// <summary>
        /// From display (view) coordinates to frame coordinates; the inverse of TranslateToView.
        /// </summary>
        Point TranslateFromView(Point point);

        Point TranslateToView(Point point);
    }
}
