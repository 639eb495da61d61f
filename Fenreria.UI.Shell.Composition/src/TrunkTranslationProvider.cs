/*
 * Adapts a result translator, which hands out objects by string key, to the translation provider
 * contract and persists the provider's settings. GetTranslator maps each supported result type to
 * a member of the translator-interface enum, asks the result translator for the object under that
 * member's name, and casts it to a value translator. GetState and SetState round-trip the Settings
 * object under a single key taken from the nested enum, so both methods must keep using that same
 * name.
 */
using EvsaLix.Configuration;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.UI.Shell.Composition
{
    internal class TrunkTranslationProvider : ITranslationProvider
    {
        private readonly IResultTranslator _resultTranslator;

        public TrunkTranslationProvider(IResultTranslator resultTranslator)
        {
            _resultTranslator = resultTranslator;
            // Settings is created once here and never replaced; SetState only loads state into
            // this same instance.
            Settings = new PersistedTranslationSettings();
        }

        public TranslationSettings Settings { get; }

        public IResultValueTranslator GetTranslator(EvsaLix.Results.ResultType resultType)
        {
            switch (resultType)
            {
                case EvsaLix.Results.ResultType.Aperture:
                    // The as-cast yields null instead of throwing when the looked-up object is
                    // null or of another type, so every branch here can return null to the caller.
                    return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.Aperture.ToString()) as IResultValueTranslator;
                case EvsaLix.Results.ResultType.BeamMode:
                    return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.BeamMode.ToString()) as IResultValueTranslator;
                case EvsaLix.Results.ResultType.Miscellaneous:
                    return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.Misc.ToString()) as IResultValueTranslator;
                case EvsaLix.Results.ResultType.WaveFront:
                    return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.Wavefront.ToString()) as IResultValueTranslator;
                case EvsaLix.Results.ResultType.XCoord:
                    return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.XCoordinateTranslator.ToString()) as IResultValueTranslator;
                case EvsaLix.Results.ResultType.YCoord:
                    return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.YCoordinateTranslator.ToString()) as IResultValueTranslator;
                case EvsaLix.Results.ResultType.Distance:
                    return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.DistanceTranslator.ToString()) as IResultValueTranslator;
                case EvsaLix.Results.ResultType.RayMatrix:
                    return _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.RayMatrix.ToString()) as IResultValueTranslator;
                // Any result type not listed above ends here as an exception, never as a null
                // translator.
                default:
                    throw new ArgumentOutOfRangeException(
                        "resultType",
                        "The specified translator type is not available.");
            }
        }

        public EvsaLix.Configuration.IPersistentStateDictionary GetState()
        {
            // The key comes from the enum member's name, so the entry is stored under the text
            // Settings.
            return new EvsaLix.Configuration.PersistentStateDictionary
            {
                {
                    TranslationProviderStateName.Settings.ToString(),
                    Settings.GetState()
                }
            };
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            // The key must match the one GetState writes; a new empty PersistentStateDictionary is
            // passed as the third argument alongside the callback that loads the settings.
            nodes.TryApplyValue(
                TranslationProviderStateName.Settings.ToString(), 
                (PersistentStateDictionary settings) => { Settings.SetState(settings); }, 
                new PersistentStateDictionary());
        }

        /// <summary>
        /// Member names become persisted keys through ToString, so renaming Settings changes the
        /// key and state saved under the old name is no longer read.
        /// </summary>
        public enum TranslationProviderStateName
        {
            Settings
        }
    }
}
