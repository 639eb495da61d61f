using System;
using System.Linq;
using System.Windows;
using EvsaLix.Results.Translation;
using EvsaLix.UI.Adapters;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.UI.Client.Results;

namespace Fenreria.UI.Client.Controllers
{
    /// <summary>
    /// A line profile through the cursor in the frame shown: X is the row through the cursor, Y
    /// its column. Each pixel gives its position along the line (in the beam-width units) and its
    /// intensity (in counts); the location is the line's place on the frame.
    /// </summary>
    public class LineProfileDisplayAdapter : CursorTrackingProfileDisplayAdapter
    {
        private readonly IFrameCaptureController _frameCaptureController;
        private readonly ITranslateResults _intensityTranslator;
        private readonly bool _isRow;
        private readonly ILengthTranslator _lengthTranslator;
        private readonly IResultValueTranslator _locationTranslator;
        private readonly IResultValueTranslator _positionTranslator;

        public LineProfileDisplayAdapter(bool isRow, ITranslationProvider translationProvider, IResultsProvider resultsProvider,
            ICursor cursor, IFrameCaptureController frameCaptureController)
            : base(translationProvider, resultsProvider, cursor)
        {
            _isRow = isRow;
            _frameCaptureController = frameCaptureController;
            IResultValueTranslator x = resultsProvider.GetTranslator<IXCoordTranslator>(ResultTranslatorInterfaces.XCoordinateTranslator.ToString());
            IResultValueTranslator y = resultsProvider.GetTranslator<IYCoordTranslator>(ResultTranslatorInterfaces.YCoordinateTranslator.ToString());
            (_positionTranslator, _locationTranslator) = isRow ? (x, y) : (y, x);
            _lengthTranslator = resultsProvider.GetTranslator<ILengthTranslator>(ResultTranslatorInterfaces.LengthTranslator.ToString());
            _intensityTranslator = resultsProvider.GetTranslator<ITranslateResults>(ResultTranslatorInterfaces.Intensity.ToString());
        }

        public override string Name => _isRow ? "X" : "Y";

        /// <summary>
        /// The cursor's Y for the row, its X for the column, in millimetres: the base of the
        /// distance translator the location is shown with.
        /// </summary>
        protected override double GetCursorLocation(Point cursorPoint, double angle) =>
            _lengthTranslator.TranslateToBase(_locationTranslator.Translate(_isRow ? cursorPoint.Y : cursorPoint.X)) / 1000;

        /// <summary>
        /// Empty until a frame has been taken; a cursor off the frame cuts at its edge, as the
        /// logger's cursor profiles do.
        /// </summary>
        protected override ProfileValue[] CreateProfile(Point cursorPoint, double angle)
        {
            var frame = _frameCaptureController.GetFrameFromBuffer(_frameCaptureController.CurrentFrameNumber);
            if (!frame.HasData)
                return new ProfileValue[0];

            var data = frame.Data;
            int width = frame.Width, x = Math.Min(Math.Max((int)cursorPoint.X, 0), width - 1), y = Math.Min(Math.Max((int)cursorPoint.Y, 0), frame.Height - 1);
            return Enumerable.Range(0, _isRow ? width : frame.Height)
                .Select(i => new ProfileValue(_positionTranslator.Translate(i), _intensityTranslator.Translate(data[_isRow ? y * width + i : i * width + x])))
                .ToArray();
        }
    }
}
