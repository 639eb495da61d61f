/*
 * Sums pixel values inside a square, rotated box around the beam centroid and publishes the sum as
 * the hidden "BeamTotalLegacy" result. The box is sized from the X and Y beam widths together with
 * the off-axis indicator fetched from the engine. ReceiveData keeps the latest frame, and
 * Calculate picks the box side and builds the box's lines from that frame. The pixels of every
 * line are then added in parallel.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers.Result_Engine;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Application;
using EvsaLix.Results;

namespace ResultsLib.PowerEnergy
{
    public class BeamTotalLegacy : Calculation
    {
        private IResult _total;
        private IResult _centroidX;
        private IResult _centroidY;
        private IResult _orientation;
        private IResult _beamWidthX;
        private IResult _beamWidthY;
        private IFrame _currentFrame;
        private IIndicateOnAxis _axisIndicator;
        private AxisChangeRouter _axisChangeRouter = new AxisChangeRouter();

        public BeamTotalLegacy()
            : base()
        {
            Name = "BeamTotalLegacy";
            DefaultGroup = "powerEnergy";
            _total = AddResult("BeamTotalLegacy", ResultType.Double);
            _total.Hide();
        }

        public override void InitializeDependentResults()
        {
            _centroidX = GetDependentResult("centroidX");
            _centroidY = GetDependentResult("centroidY");
            _orientation = GetDependentResult("Orientation_DoesNotForceOffAxis");
            _beamWidthX = GetDependentResult("BeamWidthX");
            _beamWidthY = GetDependentResult("BeamWidthY");
            // A direct cast, so an interface of the wrong type throws InvalidCastException, while
            // a missing one is caught by the null check below.
            _axisIndicator = (IIndicateOnAxis)this._engine.GetInterfaceX(ResultEngineInterfaces.OffAxisIndicator.ToString());
            if (_axisIndicator == null)
            {
                throw new System.InvalidOperationException(Name + " failed to get the OFF_AXIS_INDICATOR");
            }
        }
        public override void ReceiveData(IFrame frame, ILineCollection lines)
        {
            base.ReceiveData(frame, lines);
            _currentFrame = frame;
        }

        public override void Calculate()
        {
            double beamWidth;

            // On axis, the X width alone sets the side. Otherwise the larger width is used, so X
            // 40 and Y 55 give a 55 by 55 box.
            if (_axisIndicator.OnAxis)
            {
                beamWidth = (double)_beamWidthX.Value;
            }
            else
            {
                beamWidth = Math.Max((double)_beamWidthX.Value, (double)_beamWidthY.Value);
            }

            var limitingFormat = new LimitingFormat(beamWidth, beamWidth, new System.Windows.Point((double)_centroidX.Value, (double)_centroidY.Value),
                    LimitingType.Retro, LimitingShape.Rectangle, (double)_orientation.Value);

            LineCollection lineCollection = new LineCollection(_currentFrame, limitingFormat);
            lineCollection.Data = _currentFrame.Data;
            var data = _lines.Data;
            var rWidth = _lines.FrameWidth;

            long totalCounts = 0;

            // Per-line local sums are merged with a single Interlocked.Add each, so concurrent
            // lines do not overwrite one another.
            Parallel.ForEach(lineCollection.Lines, line =>
            {
                long totalSection = 0;
                var startPoint = line.Start;
                var endPoint = line.End;
                var scanRow = (int)startPoint.Y;
                var endScan = (int)endPoint.X + 1;

                // The column range includes the end X; the pixel index is row times frame width
                // plus column.
                for (var scanCol = (int)startPoint.X; scanCol < endScan; scanCol++)
                {
                    totalSection += data[scanRow * rWidth + scanCol];
                }

                Interlocked.Add(ref totalCounts, totalSection);
            });

            // The long sum is converted to double for the result.
            _total.Value = (double?)totalCounts;
        }
    }
}
