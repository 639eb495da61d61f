using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.Translator
{
    /// <summary>
    /// The result translator's trunk over a result engine, which it holds under RESULT_ENGINE,
    /// with the unit settings and the translators: length, distance, angle, power, energy,
    /// energy density, percent, and over a <see cref="ResultEngineCLT"/> also intensity, X and Y
    /// coordinates, PE and the result names. "IFluenceTranslator.result" gives each result its own
    /// fluence translator; "XCoordinate.result" and "YCoordinate.result" give the shared coordinate
    /// translators. A value key ("ResultCurrentValue..." or "StatisticValue...") gives the engine's
    /// result translated (lengths in micrometres by the length translator, widths and X positions
    /// in pixels by the X coordinate translator, Y positions by the Y one, distances by the distance translator, angles by the angle translator, a power
    /// density by its fluence translator, a beam parameter product in mm·mrad, other results as
    /// they are), one object per key. Keys may use any spelling of a
    /// <see cref="ResultTranslatorInterfaces"/> member.
    /// </summary>
    public class ResultTranslatorCLT : CoreLogicTrunk, IResultTranslator
    {
        private readonly FixedUnitTranslator _beamParameterProduct = new FixedUnitTranslator("mm·mrad", "F3");
        private readonly Dictionary<string, ITranslatedResult> _translated = new Dictionary<string, ITranslatedResult>();
        private readonly Dictionary<string, FluenceTranslator> _fluence = new Dictionary<string, FluenceTranslator>();
        private readonly TranslationSettings _settings;

        public ResultTranslatorCLT(ISupportInterfaceX resultEngine)
        {
            var settings = _settings = new TranslationSettings();
            AddInterfaceX("RESULT_ENGINE", resultEngine);
            AddInterfaceX(ResultTranslatorInterfaces.ITranslationSettingsTrunkLabel.ToString(), settings);
            AddInterfaceX(ResultTranslatorInterfaces.LengthTranslator.ToString(), new LengthTranslator(settings));
            AddInterfaceX(ResultTranslatorInterfaces.DistanceTranslator.ToString(), new DistanceTranslator(settings));
            AddInterfaceX(ResultTranslatorInterfaces.AngleTranslator.ToString(), new AngleTranslator());
            AddInterfaceX(ResultTranslatorInterfaces.RESULT_TRANSLATOR_POWER.ToString(), new PowerEnergyTranslator(settings, "W"));
            AddInterfaceX(ResultTranslatorInterfaces.RESULT_TRANSLATOR_ENERGY.ToString(), new PowerEnergyTranslator(settings, "J"));
            AddInterfaceX(ResultTranslatorInterfaces.RESULT_TRANSLATOR_ENERGYDENSITY.ToString(), new PowerEnergyTranslator(settings, "J/cm²"));
            AddInterfaceX(ResultTranslatorInterfaces.RESULT_TRANSLATOR_PERCENT.ToString(), new FixedUnitTranslator("%", "F1"));
            if (resultEngine is ResultEngineCLT engine)
            {
                AddInterfaceX(ResultTranslatorInterfaces.ENUMERATOR.ToString(), new ResultNameEnumerator(engine));
                AddInterfaceX(ResultTranslatorInterfaces.Intensity.ToString(), new IntensityTranslator(engine));
                AddInterfaceX(ResultTranslatorInterfaces.XCoordTranslator.ToString(), new XCoordTranslator(engine, settings));
                AddInterfaceX(ResultTranslatorInterfaces.YCoordTranslator.ToString(), new YCoordTranslator(engine, settings));
                AddInterfaceX(ResultTranslatorInterfaces.PETranslator.ToString(), new PETranslator(engine, settings));
            }
        }

        public override object GetInterfaceX(string interfaceX)
        {
            if (InterfaceKeys.TryParse(interfaceX, out ResultTranslatorInterfaces value, out var rest) && rest != null
                && (value == ResultTranslatorInterfaces.ResultCurrentValue || value == ResultTranslatorInterfaces.StatisticValue))
                return GetTranslated(value + "." + rest);

            // "IFluenceTranslator.result": each result has its own, as its quantifier may be overridden.
            if (rest != null && value == ResultTranslatorInterfaces.IFluenceTranslator)
            {
                lock (_fluence)
                {
                    if (!_fluence.TryGetValue(rest, out var fluence))
                        _fluence[rest] = fluence = new FluenceTranslator(_settings);
                    return fluence;
                }
            }

            // "XCoordinate.result": every result's positions share the frame's coordinate translator.
            if (rest != null && (value == ResultTranslatorInterfaces.XCoordTranslator || value == ResultTranslatorInterfaces.YCoordTranslator))
                return base.GetInterfaceX(value.ToString());

            return base.GetInterfaceX(InterfaceKeys.Canonical<ResultTranslatorInterfaces>(interfaceX));
        }

        public override void AddInterfaceX(string interfaceX, object o)
        {
            base.AddInterfaceX(InterfaceKeys.Canonical<ResultTranslatorInterfaces>(interfaceX), o);
        }

        /// <summary>
        /// Null when the engine has no such result.
        /// </summary>
        private ITranslatedResult GetTranslated(string key)
        {
            lock (_translated)
            {
                if (_translated.TryGetValue(key, out var translated) && !translated.Result.IsDead)
                    return translated;

                var engine = (ISupportGetInterfaceX)base.GetInterfaceX(ResultTranslatorInterfaces.RESULT_ENGINE.ToString());
                if (!(engine?.GetInterfaceX(key) is IResult result))
                    return null;

                var names = base.GetInterfaceX(ResultTranslatorInterfaces.ENUMERATOR.ToString()) as IEnumerateResultNames;
                // A statistic's sample size is a count, whatever its result measures.
                var isCount = key.Split('.').Any(s => string.Equals(s, "SampleSize", StringComparison.OrdinalIgnoreCase));
                translated = new TranslatedResult(result, isCount ? null : TranslatorFor(result), names?.GetDisplayName(result.Name) ?? result.Name);
                _translated[key] = translated;
                return translated;
            }
        }

        private IResultValueTranslator TranslatorFor(IResult result)
        {
            switch (result.ResultType)
            {
                case ResultType.LinearDimension1D:
                case ResultType.Diameter:
                    return (IResultValueTranslator)base.GetInterfaceX(ResultTranslatorInterfaces.LengthTranslator.ToString());
                case ResultType.LENGTH:
                case ResultType.Spatial:
                case ResultType.dX:
                case ResultType.Size:
                case ResultType.Center:
                case ResultType.DoublePrecision:
                    return (IResultValueTranslator)base.GetInterfaceX(ResultTranslatorInterfaces.XCoordTranslator.ToString());
                case ResultType.dY:
                    return (IResultValueTranslator)base.GetInterfaceX(ResultTranslatorInterfaces.YCoordTranslator.ToString());
                case ResultType.Distance:
                    return (IResultValueTranslator)base.GetInterfaceX(ResultTranslatorInterfaces.DistanceTranslator.ToString());
                case ResultType.Angle:
                    return (IResultValueTranslator)base.GetInterfaceX(ResultTranslatorInterfaces.AngleTranslator.ToString());
                case ResultType.PowerDensity:
                    return (IResultValueTranslator)GetInterfaceX(ResultTranslatorInterfaces.IFluenceTranslator + "." + result.Name);
                case ResultType.BeamParameterProduct:
                    return _beamParameterProduct;
                default:
                    return null;
            }
        }
    }
}
