using System;
using System.Collections.Generic;
using System.Linq;
using BeamPeek.Interfaces.ResultEngine;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;

namespace ResultsLib.BeamPeek
{
    /// <summary>
    /// Fits the run's full beam widths against z as ISO 11146-1 does, by least squares on the
    /// squared width: w² = a + b·z + c·z². Gives the waist width w02 (µm) and location z02 (mm),
    /// the full-angle divergence theta02 (rad), the Rayleigh length (mm), the beam parameter
    /// product (waist radius times half-angle, mm·mrad), M² at the wavelength setting (nm) and its
    /// inverse K, and the power density at the waist (the power at the waist per cm²). Fewer than
    /// three points, or a caustic that does not open, leave the results empty.
    /// </summary>
    public class CausticFit : Calculation, ICausticCalculation
    {
        private readonly IResult _waistWidth;
        private readonly IResult _waistLocation;
        private readonly IResult _divergence;
        private readonly IResult _rayleigh;
        private readonly IResult _bpp;
        private readonly IResult _m2;
        private readonly IResult _k;
        private readonly IResult _powerDensity;
        private IResult _run;
        private IResult _power;
        private ICalculationSettingsContainer _settings;

        public CausticFit()
        {
            Name = "Caustic Fit";
            DefaultGroup = "laser";
            _waistWidth = AddResult(BPResultNames.WAIST_DIAMETER, ResultType.Diameter);
            _waistLocation = AddResult(BPResultNames.WAIST_LOCATION, ResultType.Distance);
            _divergence = AddResult(BPResultNames.THETA_02, ResultType.Angle);
            _rayleigh = AddResult(BPResultNames.RAYLEIGH_LENGTH, ResultType.Distance);
            _bpp = AddResult(BPResultNames.BPP, ResultType.BeamParameterProduct);
            _m2 = AddResult(BPResultNames.BP_M2, ResultType.Unitless);
            _k = AddResult(BPResultNames.BP_K, ResultType.Unitless);
            _powerDensity = AddResult(BPResultNames.POWERDENSITY_AT_WAIST, ResultType.PowerDensity);
        }

        public override void InitializeDependentResults()
        {
            _run = GetDependentResult(BPResultNames.BP_RUN);
            _power = GetDependentResult(BPResultNames.POWER_AT_MIN_Z);
            _settings = _engine.GetInterfaceX("RESULT_SETTINGS_CONTAINER") as ICalculationSettingsContainer
                    ?? throw new InvalidOperationException(Name + " calculation is unable to find the ICalculationSettingsContainer");
        }

        public override void Calculate()
        {
            // The run holds z and width in µm; z is fitted in mm about the mean z, so c comes out
            // in µm²/mm² and sqrt(c) in mrad.
            var points = _run.OValue as List<CausticDataPoint>;
            if (points == null || points.Count < 3)
            {
                ClearResultValues();
                return;
            }

            var mean = points.Average(p => p.ZLocation) / 1000;
            var s = new double[5];
            var t = new double[3];
            foreach (var point in points)
            {
                double z = point.ZLocation / 1000 - mean, zk = 1;
                for (var k = 0; k < 5; k++, zk *= z)
                {
                    s[k] += zk;
                    if (k < 3)
                        t[k] += point.BeamWidth * point.BeamWidth * zk;
                }
            }

            // The normal equations solved by Cramer's rule.
            var det = Det(s[0], s[1], s[2], s[1], s[2], s[3], s[2], s[3], s[4]);
            var a = Det(t[0], s[1], s[2], t[1], s[2], s[3], t[2], s[3], s[4]) / det;
            var b = Det(s[0], t[0], s[2], s[1], t[1], s[3], s[2], t[2], s[4]) / det;
            var c = Det(s[0], s[1], t[0], s[1], s[2], t[1], s[2], s[3], t[2]) / det;
            var waistSquared = a - b * b / (4 * c);
            if (!(c > 0) || !(waistSquared > 0))
            {
                ClearResultValues();
                return;
            }

            var w0 = Math.Sqrt(waistSquared);
            var theta = Math.Sqrt(c) / 1000;
            _waistWidth.Value = w0;
            _waistLocation.Value = mean - b / (2 * c);
            _divergence.Value = theta;
            _rayleigh.Value = w0 / theta / 1000;
            _bpp.Value = w0 * theta / 4;

            double? m2 = null;
            if (_settings.TryGetSettingValue(ReservedProgrammableSettings.WAVELENGTH, out double wavelength) && wavelength > 0)
                m2 = Math.PI * w0 * 1000 * theta / (4 * wavelength);

            _m2.Value = m2;
            _k.Value = 1 / m2;
            var radiusCm = w0 / 2 * 1e-4;
            _powerDensity.Value = _power.Value / (Math.PI * radiusCm * radiusCm);
        }

        private static double Det(double a, double b, double c, double d, double e, double f, double g, double h, double i)
        {
            return a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
        }
    }
}
