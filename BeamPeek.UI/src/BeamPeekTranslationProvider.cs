/*
 * Maps each result type to a unit translator fetched by name from the result translator, and
 * exposes translation settings created once for each provider. Only Diameter, Energy, Percent,
 * Power and PowerDensity are mapped; any other type throws ArgumentOutOfRangeException.
 */
namespace BeamPeek.UI;

using System;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using Converters;
using Interfaces.Common;
using Fenreria.Interfaces.ResultEngine;

public class BeamPeekTranslationProvider : ITranslationProvider
{
    private readonly IResultTranslator _resultTranslator;

    public BeamPeekTranslationProvider(IResultTranslator resultTranslator)
    {
        _resultTranslator = resultTranslator;
        // Created once here; the property has no setter, so the instance stays the same for the
        // provider's lifetime.
        Settings = new PersistedTranslationSettings();
    }

    public TranslationSettings Settings { get; }

    /// <summary>
    /// Each lookup uses as, so a translator of the wrong type comes back as null rather than
    /// throwing. PowerDensity is served by the energy-density translator.
    /// </summary>
    public IResultValueTranslator GetTranslator(ResultType resultType)
    {
        switch (resultType)
        {
            case ResultType.Diameter:
                return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.RESULT_TRANSLATOR_MICRON.ToString()) as IResultValueTranslator;

            case ResultType.Energy:
                return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.RESULT_TRANSLATOR_ENERGY.ToString()) as IResultValueTranslator;

            case ResultType.Percent:
                return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.RESULT_TRANSLATOR_PERCENT.ToString()) as IResultValueTranslator;

            case ResultType.Power:
                return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.RESULT_TRANSLATOR_POWER.ToString()) as IResultValueTranslator;

            case ResultType.PowerDensity:
                return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.RESULT_TRANSLATOR_ENERGYDENSITY.ToString()) as IResultValueTranslator;

            default:
                throw new ArgumentOutOfRangeException(nameof(resultType), "The specified translator type is not available.");
        }
    }

    public enum TranslationProviderStateName
    {
        Settings
    }
}
