/*
 * Finds the diameter of a centroid-centred Ellipse limiting region, given the same value for both
 * sizes, whose raw pixel sum reaches a given fraction of the powerEnergyTotal result.
 * SmallestApertureBase binary-searches integer diameters, summing pixels inside the region
 * combined with the calculation's lines. It then interpolates linearly between the two
 * neighbouring diameters that bracket the target. SmallestAperture865 uses the fixed fraction
 * 0.865. SmallestApertureProg takes its fraction from the engine's settings manager through a
 * change router and persists the value when no setting exists. ReceiveData must precede Calculate,
 * because the search reads the stored frame.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Settings;
using ResultsLib;
using EvsaLix.Results;

using EvsaLix.Configuration;
using Fenreria.Shared;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Application;

namespace ResultsLib.Spatial
{
    public class SmallestApertureBase : Fenreria.ResultEngine.Calculation
    {
        private IFrame _currentFrame;
        private IResult _total;
        private IResult _centroidX;
        private IResult _centroidY;

        /// <summary>
        /// CalculateSmallestAperture sets these before any calcTotal call, and calcTotal reads them
        /// to place each region, so that order is required.
        /// </summary>
        private double centroidXValue;
        private double centroidYValue;
        private double totalCounts;

        public override void ReceiveData(IFrame frame, Fenreria.Interfaces.ResultEngine.ILineCollection lines)
        {
            base.ReceiveData(frame, lines);
            _currentFrame = frame;
        }

        public override void InitializeDependentResults()
        {
            this._total = base.GetDependentResult("powerEnergyTotal");
            this._centroidX = base.GetDependentResult("centroidX");
            this._centroidY = base.GetDependentResult("centroidY");
        }

        protected double CalculateSmallestAperture(double clipPercent)
        {
            centroidXValue = (double)_centroidX.Value.Value;
            centroidYValue = (double)_centroidY.Value.Value;
            totalCounts = (double)_total.Value.Value;

            // Height + width is the upper diameter for the search, and its total is computed once;
            // diameter 0 is given a total of 0 without summing.
            var max = _currentFrame.Height + _currentFrame.Width;

            // The target rounds up: a total of 1001 at 0.865 gives ⌈865.865⌉ = 866.
            return binary_search((long)Math.Ceiling((double)_total.Value.Value * clipPercent), 0, max, 0, calcTotal(max));
        }

        /// <summary>
        /// Recursively halves the diameter range, with minDiamTotal and maxDiamTotal holding the
        /// sums at minDiam and maxDiam.
        /// </summary>
        private double binary_search(long clip, int minDiam, int maxDiam, long minDiamTotal, long maxDiamTotal)
        {
            if (maxDiam - minDiam == 1)
            {
                // For adjacent diameters, the result is interpolated linearly. For example, a clip
                // of 1000 between 900 at diameter 10 and 1100 at diameter 11 gives 10 + 100/200 =
                // 10.5.
                return minDiam + ((double)(clip - minDiamTotal)) / ((double)(maxDiamTotal - minDiamTotal));
            }
            else if (maxDiam == minDiam)
            {
                return maxDiam;
            }
            var mid = minDiam + ((maxDiam - minDiam)/2);
            var midTotal = calcTotal(mid);

            // A mid sum above the target lowers the upper bound, and one below it raises the lower
            // bound; an exact hit returns mid with no fractional part.
            if (midTotal > clip)
            {
                return binary_search(clip, minDiam, mid, minDiamTotal, midTotal);
            }
            else if (midTotal < clip)
            {
                return binary_search(clip, mid, maxDiam, midTotal, maxDiamTotal);
            }
            else
            {
                return mid; 
            }
        }

        private long calcTotal(int diameter)
        {
            // Region centred on the stored centroid, with both sizes set to the diameter, the Clip
            // type and a zero angle.
            var lim = new LimitingFormat(diameter, diameter
                    , new System.Windows.Point(centroidXValue, centroidYValue),
                    LimitingType.Clip, LimitingShape.Ellipse, 0);
            var lc = new Fenreria.Shared.LineCollection(_currentFrame, lim);
            var ret_val = lc + (Fenreria.Shared.LineCollection)this._lines;

            var data = _currentFrame.Data;
            var frameWidth = _currentFrame.Width;
            ret_val.Data = data;

            var total = 0L;

            // Each line's sum is built locally in a long and added with Interlocked.Add, so
            // workers update the total without a lock.
            Parallel.ForEach(ret_val.Lines, line =>
                {
                    var val = 0L;
                    Point lineStart = line.Start;
                    var xD = (int)lineStart.X;
                    var yD = (int)lineStart.Y;
                    var xEnd = (int) line.End.X + 1;
                    for (xD = (int) lineStart.X; xD < xEnd; xD++)
                    {
                        // Raw pixel values are summed with no clip; the frame width is the row
                        // stride.
                        val += (long) data[yD*frameWidth + xD];
                    }
                    Interlocked.Add(ref total, val);

                });
            return total;
        }

        public override void Calculate()
        {
            // The base only supplies the search, so calling Calculate on a subclass that does not
            // override it throws.
            throw new NotImplementedException("Calculate must be overridden");
        }
    }
    
    public class SmallestAperture865 : SmallestApertureBase, IApplicationConfigurable
    {
        /// <summary>
        /// For ScanSlit, PwrMap and Beam_CCD the width result is hidden.
        /// </summary>
        public void Configure(ApplicationTypes application)
        {
            if (application == ApplicationTypes.ScanSlit 
                || application ==ApplicationTypes.PwrMap
                || application == ApplicationTypes.Beam_CCD)
            {
                this._width.Hide();
            }
        }

        public const double SMALLEST_APERATURE_865_CLIP = 0.865;

        private IResult _width;
        
        public SmallestAperture865()
        {
            this.DefaultGroup = "spatial";
            this._width = AddResult("smallestAperture865", ResultType.DoublePrecision);
            // Marked as an ISO result, with the reference string carried as given.
            this._width.ISO = true;
            this._width.ISOReference = "11145 3.3.1";
        }

        public override void Calculate()
        {
            var result = CalculateSmallestAperture(SMALLEST_APERATURE_865_CLIP);

            this._width.Value = result;
        }
    }

    /// <summary>
    /// Disallowed for the same three applications for which SmallestAperture865 hides its result.
    /// </summary>
    [DisallowedApplications(ApplicationTypes.ScanSlit, ApplicationTypes.PwrMap, ApplicationTypes.Beam_CCD)]
    public class SmallestApertureProg : SmallestApertureBase, IProgrammableCalculation
    {
        private IManageProgrammableSettings _settingsManager;
        private readonly ProgrammableCalculationChangeRouter _settingsChangeRouter = new ProgrammableCalculationChangeRouter();
        /// <summary>
        /// Fraction used by Calculate; it stays 0.865 until settings replace it.
        /// </summary>
        private double progPercentClip = 0.865;
        private IResult _widthProg;
        
        public SmallestApertureProg()
        {
            this.DefaultGroup = "spatial";
            this._widthProg = AddResult("smallestAperatureProg", ResultType.DoublePrecision);
            this._widthProg.ISO = true;
            this._widthProg.ISOReference = "11145 3.3.1";
            this._settingsChangeRouter.SmallestApertureSettingsChange += _settingsChangeRouter_SmallestAperatureSettingsChange;
        }
        
        void _settingsChangeRouter_SmallestAperatureSettingsChange(object sender)
        {
            // A non-manager sender fails the cast with InvalidCastException, and a null sender is
            // turned into InvalidOperationException.
            var settingsManager = (IManageProgrammableSettings)sender;
            if (settingsManager == null)
                throw new InvalidOperationException("Expecting a ProgrammableSettingsManager here");

            SetProgrammableSettings(settingsManager.GetSettings(ProgrammableCalculationNames.SmallestAperture.ToString()));
        }


        public override void InitializeDependentResults()
        {
            // The base call binds the total and centroid results first. The settings registration
            // follows and throws if the manager is missing or refuses the callback.
            base.InitializeDependentResults();

            this._settingsManager = (IManageProgrammableSettings)((ISupportGetInterfaceX)this._engine).GetInterfaceX(ResultEngineInterfaces.ResultSettings.ToString());

            if (this._settingsManager == null)
                throw new InvalidOperationException(this.Name + " calculation is unable to find the result settings");

            if (!this._settingsManager.AddCallback(this._settingsChangeRouter))
                throw new InvalidOperationException(this.Name + " calculation failed to register for settings change events");

            this._settingsManager.EventRefresh(this._settingsChangeRouter);
        }

        public override void Dispose()
        {
            this._settingsManager.RemoveCallback(this._settingsChangeRouter);
            base.Dispose();
        }

        public override void Calculate()
        {
            var result = CalculateSmallestAperture(progPercentClip);

            this._widthProg.Value = result;
        }
       
        #region IProgrammableCalculation Members

        public void SetProgrammableSettings(IPersistentStateDictionary nodes)
        {
            bool save = false;
            // The unboxing cast needs a boxed double. Here the field is assigned directly, so
            // _upToDate is not cleared.
            if (nodes.ContainsKey(SmallestApertureSettings.SmallestApertureValue.ToString()))
                progPercentClip = (double)nodes[SmallestApertureSettings.SmallestApertureValue.ToString()];
            else
                save = true;

            // If the node didn't exist, persist the node.
            if (save)
            {
                // Temporarily remove the event handler. Otherwise, it will get called right after adding the programmble setting.
                this._settingsChangeRouter.SmallestApertureSettingsChange -= _settingsChangeRouter_SmallestAperatureSettingsChange;

                // The value persisted is the current progPercentClip.
                this._settingsManager.AddSettings(ProgrammableCalculationNames.SmallestAperture.ToString(), GetProgrammableSettings());

                // Put the event handler back.
                this._settingsChangeRouter.SmallestApertureSettingsChange += _settingsChangeRouter_SmallestAperatureSettingsChange;
            }
        }

        #endregion

        #region IPersistent Members

        public IPersistentStateDictionary GetProgrammableSettings()
        {
            // One-entry dictionary under the SmallestApertureValue key, the same key
            // SetProgrammableSettings reads back.
            var p = new PersistentStateDictionary
                {
                    {
                        SmallestApertureSettings.SmallestApertureValue.ToString(), this.progPercentClip
                    }
                };
            return p;
        }

        #endregion
    }
}
