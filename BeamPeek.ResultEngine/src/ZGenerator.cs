/*
 * Suggests the next z position at which to take a beam caustic measurement, based on how many
 * points have been collected so far. The constructor looks up the run result and the waist width,
 * waist location and Rayleigh length results from the result engine, and throws if any is missing.
 * It then subscribes to run changes through a router. Each change replaces the cached point list,
 * and ZRecomendation reads that list with the current waist and Rayleigh values on every call.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.Events;
using System;
using System.Collections.Generic;
using BeamPeek.Interfaces.ResultEngine;
using System.Linq;



namespace BeamPeek.ResultEngine
{
    public class ZGenerator : IZGenerator
    {
        #region Constructor
        public ZGenerator(ISupportGetInterfaceX resultEngine)
        {
            // Set before the lookups so the getter sees an empty list, and returns 40, until the
            // first run update arrives.
            _run = new List<CausticDataPoint>();

            if (resultEngine == null)
            {
                throw new InvalidOperationException("ZGenerator failed to get result engine");
            }

            _bpRun = resultEngine.GetInterfaceX($"{ResultEngineInterfaces.BeamPeek}.BPRun") as IResult;
            if (_bpRun == null)
            {
                throw new InvalidOperationException("ZGenerator can't locate BP_RUN");
            }

            _waistWidth = resultEngine.GetInterfaceX($"{ResultEngineInterfaces.BeamPeek}.w02") as IResult;
            if (_waistWidth == null)
            {
                throw new InvalidOperationException("ZGenerator can't locate WAIST_DIAMETER");
            }

            _waistLocation = resultEngine.GetInterfaceX($"{ResultEngineInterfaces.BeamPeek}.z02") as IResult;
            if(_waistLocation == null)
            {
                throw new InvalidOperationException("ZGenerator can't locate WAIST_LOCATION");
            }

            _rayleighLength = resultEngine.GetInterfaceX($"{ResultEngineInterfaces.BeamPeek}.rayleigh") as IResult;
            if (_rayleighLength == null)
            {
                throw new InvalidOperationException("ZGenerator can't locate RAYLEIGH_LENGTH");
            }

            _runResultRouter = new ResultChangeRouter();
            _runResultRouter.OResultChange += RunResultChanged;                
            ((ISupportServerChange)_bpRun).AddCallback(_runResultRouter);
        }
        #endregion Constructor

        #region Implementation of IZGenerator

        private void RunResultChanged(object result)
        {
            // Replaces the whole list rather than appending; the pushed object must be a List of
            // CausticDataPoint or the cast throws.
            _run = (List<CausticDataPoint>)result;
        }

        /// <summary>
        /// Kept between calls, but every branch that returns it assigns it first.
        /// </summary>
        private double guess = 25;

        public double ZRecomendation { 
            get {
                double firstPoint = 40;
                double secondPoint = 30;
                switch (_run.Count)
                {
                    case 0:
                        return firstPoint;

                    case 1:
                        return secondPoint;

                    case 2:
                        // ZLocation is divided by 1000 here and below to match the waist and
                        // Rayleigh scale. Example: widths 0 and 200 at z 40000 and 30000 give c =
                        // -20, b = 30 - 200/-20 = 40, a = 2000/π/400 ≈ 1.59, so guess = 42.
                        double c = (_run[1].BeamWidth - _run[0].BeamWidth) * 1000 / (_run[1].ZLocation - _run[0].ZLocation);
                        double b = (_run[1].ZLocation / 1000) - _run[1].BeamWidth / c;
                        double a = 2000 / Math.PI / c / c;
                        guess = Math.Round(b + a);
                        // Two identical points give 0/0, and that NaN falls back to 0; the result
                        // is held between 0 and 70.
                        if (double.IsNaN(guess) || guess < 0)
                        {
                            return 0;
                        }

                        if (guess > 70)
                        {
                            return 70;
                        }

                        return guess;

                   case 3:
                        // Lifted nullable arithmetic: if either the Rayleigh length or the waist
                        // location is null, the sum is null and 25 is used.
                        guess = _rayleighLength.Value / 2 + _waistLocation.Value ?? 25;
                        // Steps 1 below the first point when no fit is available or the suggestion
                        // would land within 1 of it.
                        if (guess == 25 || Math.Abs((_run[0].ZLocation / 1000) - guess) < 1)
                        {
                            guess = (_run[0].ZLocation / 1000) - 1;
                        }
                        return Math.Round(guess);
           

                    default:
                        guess = 25;

                        if(_rayleighLength.Value != null && _run.Count < 7)
                        {
                            // With 4 to 6 points the suggestion walks out from the waist in thirds
                            // of R. 4 gives the waist, 5 adds R/3 and 6 adds 2R/3; a null waist
                            // gives 40.
                            guess = (_rayleighLength.Value / 3) * (_run.Count - 4) + _waistLocation.Value ?? firstPoint;
                        }
                        else if(_rayleighLength.Value != null && _run.Count < 12)
                        {
                            // With 7 to 11 points the offset is R/5 times the count plus 3.5, so 7
                            // points give waist + 2.1R.
                            guess = (_rayleighLength.Value / 5) * (_run.Count + 3.5) + _waistLocation.Value ?? firstPoint;
                        }
                        else
                        {
                            // Reached with 12 or more points or with no Rayleigh length. Counts
                            // points strictly between waist + 2R and waist + 3R; comparisons with
                            // null are false, so nothing is counted then.
                            int beamsBeyond = 0;
                            foreach (var o in _run)
                            {
                                double zLocation;

                                if ((_waistLocation.Value + 2 * _rayleighLength.Value) < (o.ZLocation / 1000))
                                {
                                    zLocation = (o.ZLocation / 1000);

                                    if (zLocation < ((_waistLocation.Value + 3 * _rayleighLength.Value) ?? 0))
                                    {
                                        beamsBeyond++;
                                    }
                                }
                            }

                            // Fewer than five such points aims at waist + 2.5R, or 12.5 plus the
                            // waist when R is null; otherwise it returns to the waist.
                            guess = beamsBeyond < 5 ? (2.5 * (_rayleighLength.Value ?? 5)) + (_waistLocation.Value ?? 0) : (_waistLocation.Value ?? 0);
                        }


                        // One pass in list order: each point within R/10 of the suggestion pushes
                        // it out by R/5. With R = 10, a guess of 20.5 near a point at 20 moves to
                        // 22.5.
                        foreach (var o in _run)
                        {
                            if (Math.Abs(guess - (o.ZLocation / 1000)) < (_rayleighLength.Value ?? 0) / 10)
                            {
                                guess += (_rayleighLength.Value ?? 0) / 5;
                            }
                        }

                        // Rayleigh lengths above 10 round to whole units; otherwise, including a
                        // null R, the result keeps one decimal.
                        return _rayleighLength.Value > 10 ? Math.Round(guess) : Math.Round(guess, 1);
                
                }
            }
        }

        public const double MAXPOWERDENSITY = 100000;
        private List<CausticDataPoint> _run;
        private IResult _bpRun;
        private IResult _waistWidth;
        private IResult _waistLocation;
        private IResult _rayleighLength;
        private ResultChangeRouter _runResultRouter;

        const double FIRSTPOINT = 40.0;
        const double SECONDPOINT = 30.0;
        const double WAVELENGTH = 0.5;

        #endregion
    }
}
