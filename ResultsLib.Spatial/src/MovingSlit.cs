/*
 * Computes beam width by the moving-slit method from the strip profiles that KnifeEdge publishes,
 * rather than from the frame. Each profile is clipped at a fraction of its peak, and the width is
 * the distance between the first and last strips above that level, with linear interpolation at
 * both ends. Axis and orientation are tracked as in KnifeEdge, and the same strip spacing converts
 * strip counts to pixels. The clip fraction comes from the programmable settings manager and is
 * written back when missing. InitializeDependentResults must run before Calculate or Dispose.
 */
using System;
using EvsaLix.Results;
using Fenreria.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Events;
using EvsaLix.Application;
using Fenreria.Shared.Routers.ResultEngine;
using System.Threading.Tasks;

namespace ResultsLib.Spatial
{
    public class MovingSlit : Calculation, IProgrammableCalculation, IApplicationConfigurable
    {
        public MovingSlit()
        {
            Name = ProgrammableCalculationNames.MOVING_SLIT.ToString();

            DefaultGroup = "spatial";

            _widthX = AddResult("movingSlit_XM_", ResultType.LENGTH);
            _widthX.ISO = true;
            _widthX.ISOReference = "11146-3 4.4";
            _widthY = AddResult("movingSlit_Ym_", ResultType.LENGTH);
            _widthY.ISO = true;
            _widthY.ISOReference = "11146-3 4.4";
            _widthD = AddResult("movingSlit", ResultType.LENGTH);
            _widthD.Hide();

            _settingsChangeRouter.MovingSlitSettingsChange += new Void_Object(_settingsChangeRouter_MovingSlitSettingsChange);
        }

        public override void InitializeDependentResults()
        {
            // These names match the hidden profile results KnifeEdge registers, and initialisation
            // stops if either cannot be found.
            _knifeEdgeXTotals = GetDependentResult("KnifeEdgeTotals_X");

            if (_knifeEdgeXTotals == null)
                throw new InvalidOperationException(Name + " calculation is unable to find the knife_edge_totals_x");

            _knifeEdgeYTotals = GetDependentResult("KnifeEdgeTotals_Y");

            if (_knifeEdgeYTotals == null)
                throw new InvalidOperationException(Name + " calculation is unable to find the knife_edge_totals_y");

            // get a reference to the programmablesettings manager
            _settingsManager = (IManageProgrammableSettings)((ISupportGetInterfaceX)_engine).GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString());

            if (_settingsManager == null)
                throw new InvalidOperationException(Name + " calculation is unable to find the result settings");

            if (!_settingsManager.AddCallback(_settingsChangeRouter))
                throw new InvalidOperationException(Name + " calculation failed to register for settings change events");

            _settingsManager.EventRefresh(_settingsChangeRouter);

            // get a reference to the axis indicator
            _axisIndicator = (IIndicateOnAxis)((ISupportGetInterfaceX)_engine).GetInterfaceX(ResultEngineInterfaces.LOCATION_ON_AXIS.ToString() + "." + PartitionName);

            _axisChangeRouter.AxisChange += new Void_Bool(_axisChangeRouter_AxisChange);

            if (!_axisIndicator.AddCallback(_axisChangeRouter))
                throw new InvalidOperationException(Name + " calculation failed to register for onAxis change events");

            _axisIndicator.EventRefresh(_axisChangeRouter);
        }

        void _axisChangeRouter_AxisChange(bool b)
        {
            // As in KnifeEdge, the orientation is held only while off axis, and the results are
            // marked stale either way.
            if (!_axisIndicator.OnAxis)
                _orientation = GetDependentResult("Orientation_DoesNotForceOffAxis");
            else if (_orientation != null)
            {
                ReleaseDependentResult(_orientation);
                _orientation = null;
            }

            _upToDate = false;
        }

        public override void Dispose()
        {
            _axisIndicator.RemoveCallback(_axisChangeRouter);
            _settingsManager.RemoveCallback(_settingsChangeRouter);

            base.Dispose();
        }

        private void _settingsChangeRouter_MovingSlitSettingsChange(object sender)
        {
            IManageProgrammableSettings mgr = (IManageProgrammableSettings)sender;

            if (mgr == null)
                throw new InvalidOperationException("Expecting a ProgrammableSettingsManager here");

            SetProgrammableSettings(mgr.GetSettings(ProgrammableCalculationNames.MOVING_SLIT.ToString()));
        }

        public override void Calculate()
        {
            // Reads whatever arrays KnifeEdge last published for these results.
            long[] xTotals = (long[])_knifeEdgeXTotals.OValue;
            long[] yTotals = (long[])_knifeEdgeYTotals.OValue;

            double angle = 0;

            bool onAxis = _axisIndicator.OnAxis;

            if (!onAxis)
            {
                angle = (double)_orientation.Value.Value;
                // Uses the same quarter-turn shift and strip spacing as KnifeEdge.Calculate, so
                // strip widths convert to the same pixel scale.
                if (angle < 0) angle += Math.PI / 2;
            }

            double tanAngle = Math.Tan(angle);
            double dist = tanAngle > 1.0 ? Math.Sin(angle) : Math.Cos(angle);
            double xWidth  = GetWidth(xTotals) * dist;
            double yWidth = GetWidth(yTotals) * dist;

            // Off axis, X takes the larger width and Y the smaller. The combined value, their
            // mean, is always hidden.
            _widthX.Value = onAxis ? xWidth : Math.Max(xWidth, yWidth);
            _widthY.Value = onAxis ? yWidth : Math.Min(xWidth, yWidth);

            _widthD.Value = (xWidth + yWidth) / 2;
        }

        /// <summary>
        /// Finds the peak strip, sets the clip level at _percentPeakClip of it, then scans in from
        /// both ends for the first strip above that level. The two scans run as separate tasks that
        /// only read totals and clip, and .Result waits for both. If no strip exceeds the clip, the
        /// scans return 0 and the last index, giving Length - 1.
        /// </summary>
        private double GetWidth(long[] totals)
        {
            long maxCount = long.MinValue;

            //Compute Max value (energy)
            for (int i = 0; i < totals.Length; ++i)
            {
                if (totals[i] > maxCount)
                    maxCount = totals[i];
            }

            double clip = maxCount * _percentPeakClip;

            Task<double> from0 = Task<double>.Factory.StartNew(()=>{
                for (int index = 0; index < totals.Length; ++index)
                {
                    // The comparison is strict, so a strip exactly at the clip level counts as
                    // outside.
                    if (totals[index] > clip)
                    {
                        // Interpolates between this strip and the one before it to place the
                        // crossing inside the gap. The first strip has no predecessor, so its
                        // index is used.
                        if (index > 0)
                        {
                            return
                                InterpCenterIndex(totals[index], clip, totals[index - 1], index, index - 1);
                        }
                        else
                            return index;
                    }
                }

                return 0.0;
            });

            Task<double> fromMax = Task<double>.Factory.StartNew(()=>{
                for (int index = totals.Length - 1; index >= 0; --index)
                {
                    if (totals[index] > clip)
                    {
                        // Mirrors the forward scan: it interpolates toward the next strip, and the
                        // last strip uses its own index.
                        if (index < totals.Length - 1)
                        {
                            return InterpCenterIndex(totals[index + 1], clip, totals[index], index + 1, index);
                        }
                        else
                            return (double)index;
                    }

                }
                return (totals.Length - 1);
            });
             
            return fromMax.Result - from0.Result;
        }

        /// <summary>
        /// Linear interpolation of where the profile equals energyMid between two neighbouring
        /// strips. With C1 = (far - mid) / (mid - near), the result (indexFar + C1 * indexNear) /
        /// (C1 + 1) equals indexNear + (mid - near) / (far - near) * (indexFar - indexNear). For
        /// near 10 at index 4, far 30 at index 5 and mid 20, C1 = 1 and the result is 4.5.
        /// </summary>
        public double InterpCenterIndex(double energyFar, double energyMid,double energyNear, int indexFar, int indexNear)
        {
         
            // Guards the division that forms C1; indexFar is returned unchanged.
            if (energyMid == energyNear)
            {
                return indexFar;
            }
            double C1 = (energyFar - energyMid) / (energyMid - energyNear);
            // C1 = -1 would make the final denominator zero, which happens when far equals near.
            if (C1 == -1.0)
            {
                return (indexFar);
            }

            return (indexFar + C1 * (double)indexNear) / (C1 + 1.0);
        }
         
        /// <summary>
        /// There is no range check, and setting the current value again leaves the results marked
        /// up to date.
        /// </summary>
        public double PercentPeakClip
        {
            set
            {
                if (_percentPeakClip == value)
                    return;

                _percentPeakClip = value;
                _upToDate = false;
            }
            get { return _percentPeakClip; }
        }

        /// <summary>
        /// A missing key keeps the current clip and writes the full settings back, with the handler
        /// unsubscribed meanwhile so any resulting change notification is not handled here.
        /// </summary>
        public void SetProgrammableSettings(IPersistentStateDictionary nodes)
        {
            bool addMissingSettings = false;

            if (nodes.ContainsKey(MovingSlitSettings.PERCENT_PEAK_CLIP.ToString()))
                PercentPeakClip = (double)nodes[MovingSlitSettings.PERCENT_PEAK_CLIP.ToString()];
            else
                addMissingSettings = true;

            if (addMissingSettings)
            {
                _settingsChangeRouter.MovingSlitSettingsChange -= new Void_Object(_settingsChangeRouter_MovingSlitSettingsChange);
                _settingsManager.AddSettings(ProgrammableCalculationNames.MOVING_SLIT.ToString(), GetProgrammableSettings());
                _settingsChangeRouter.MovingSlitSettingsChange += new Void_Object(_settingsChangeRouter_MovingSlitSettingsChange);
            }
        }

        public IPersistentStateDictionary GetProgrammableSettings()
        {
            IPersistentStateDictionary dictionary = new PersistentStateDictionary();

            dictionary[MovingSlitSettings.PERCENT_PEAK_CLIP.ToString()] = _percentPeakClip;

            return dictionary;
        }

        public void Configure(ApplicationTypes application)
        {
            // Under MMF_IMAGING the X and Y widths are hidden too, leaving no visible width
            // result.
            if (application == ApplicationTypes.MMF_IMAGING)
            {
                _widthX.Hide();
                _widthY.Hide();
            }
        }

        /// <summary>
        /// By default, strips above 13.5% of the peak count as inside the slit width.
        /// </summary>
        private double _percentPeakClip = .135;
        private IManageProgrammableSettings _settingsManager;
        private readonly ProgrammableCalculationChangeRouter _settingsChangeRouter = new ProgrammableCalculationChangeRouter();
        private IIndicateOnAxis _axisIndicator;
        private readonly AxisChangeRouter _axisChangeRouter = new AxisChangeRouter();

        private readonly IResult _widthX, _widthY, _widthD;
        private IResult _knifeEdgeXTotals, _knifeEdgeYTotals;
        private IResult _orientation;
    }
}
