/*
 * Sums pixel values inside a square, rotated region centred on the beam centroid and publishes the
 * sum as a hidden double. The region's side comes from the "BeamWidth" result and its rotation
 * from the orientation result. ReceiveData keeps the latest frame, and Calculate cuts that frame
 * into horizontal pixel runs and adds them up in parallel.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using System;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Application;
using EvsaLix.Results;

namespace ResultsLib.PowerEnergy
{
    public class BeamTotal : Calculation2D
    {
        private readonly IResult _total;
        private IResult _centroidX;
        private IResult _centroidY;
        private IResult _orientation;
        private IResult _beamWidthD;
        private IFrame _currentFrame;

        public BeamTotal()
            : base()
        {
            Name = "BeamTotal";
            DefaultGroup = "powerEnergy";
            _total = AddResult("BeamTotal", ResultType.Double);
            _total.Hide();
        }

        public override void InitializeDependentResults()
        {
            _centroidX = GetDependentResult("centroidX");
            _centroidY = GetDependentResult("centroidY");
            _orientation = GetDependentResult("Orientation_DoesNotForceOffAxis");
            _beamWidthD = GetDependentResult("BeamWidth");
        }
        /// <summary>
        /// Calculate builds its line collection from the frame stored here, so this must run first.
        /// </summary>
        public override void ReceiveData(IFrame frame, ILineCollection lines)
        {
            base.ReceiveData(frame, lines);
            _currentFrame = frame;
        }

        public override void Calculate()
        {
            var limitingFormat = new LimitingFormat(
                (double)_beamWidthD.Value,
                (double)_beamWidthD.Value,
                new System.Windows.Point((double)_centroidX.Value, (double)_centroidY.Value),
                LimitingType.Retro,
                LimitingShape.Rectangle,
                (double)_orientation.Value);

            LineCollection lineCollection = new LineCollection(_currentFrame, limitingFormat);
            lineCollection.Data = _currentFrame.Data;
            var data = _lines.Data;
            var rWidth = _lines.FrameWidth;

            long totalCounts = 0;

            // Each line is summed into a local total and added once with Interlocked.Add, so
            // parallel workers never race on totalCounts.
            Parallel.ForEach(lineCollection.Lines, line =>
            {
                long totalSection = 0;
                var startPoint = line.Start;
                var endPoint = line.End;
                var scanRow = (int)startPoint.Y;
                var endScan = (int)endPoint.X + 1;

                // Columns run from the start X to the end X inclusive on the start's row. With a
                // frame width of 640, row 2 and column 5 read index 1285.
                for (var scanCol = (int)startPoint.X; scanCol < endScan; scanCol++)
                {
                    totalSection += data[scanRow * rWidth + scanCol];
                }

                Interlocked.Add(ref totalCounts, totalSection);
            });

            _total.Value = (double?)totalCounts;
        }
    }
}
