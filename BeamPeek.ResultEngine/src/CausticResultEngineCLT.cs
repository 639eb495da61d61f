/*
 * Extends the base result engine so that it registers wavelength and beam-width-basis settings and
 * serves BeamPeek-specific services by name. GetInterfaceX creates each known service on its first
 * request and caches it, so later requests return the same instance. Unknown names fall through to
 * the base engine. Each service receives this engine and resolves its own dependencies through
 * GetInterfaceX. For example, the DATASOURCE_TRUNK entry stored by the constructor is what
 * CausticDataManager and FrameCapture look up.
 */
using System;
using System.Collections.Generic;
using BeamPeek.Interfaces.ResultEngine;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using BeamPeek.Interfaces.BeamPeek;

namespace BeamPeek.ResultEngine
{
    public class CausticResultEngineCLT : ResultEngineCLT
    {
        /// <summary>
        /// Cache of services created or stored by this class. The constructor seeds it with
        /// DATASOURCE_TRUNK.
        /// </summary>
        private readonly Dictionary<string, object> _interfaceDict = new Dictionary<string, object>();

        public CausticResultEngineCLT(ICoreLogicTrunk dsTrunk, IResultFactory resultFactory) : base(dsTrunk, resultFactory)
        {
            // Stored before the settings lookup so that services built later can find the trunk
            // through GetInterfaceX. A null trunk throws ArgumentNullException here.
            _interfaceDict["DATASOURCE_TRUNK"] = dsTrunk ?? throw new ArgumentNullException(nameof(dsTrunk));
            // The container name is not in the cache, so this call falls through the override to
            // the base engine. A missing or wrongly typed container aborts construction.
            var container = GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS_CONTAINER.ToString()) as IProgrammableSettingsContainer;
            if (container == null)
            {
                throw new InvalidOperationException("CausticResultEngineCLT is unable to find the ProgrammableSettingsContainer");
            }
            ConfigureSettings(container);
        }
        
        /// <summary>
        /// Static, so any calculation settings container can be given these registrations. Both
        /// settings are registered as read-write.
        /// </summary>
        public static void ConfigureSettings(ICalculationSettingsContainer container)
        {
            container.RegisterSetting<double>(CalculationSetting.Create<double>(ReservedProgrammableSettings.WAVELENGTH, new DoubleSettingValueDefinition(1070, 0, 2000), SettingAccessibility.ReadWrite));
            container.RegisterSetting<BeamWidthBasisType>(CalculationSetting.Create<BeamWidthBasisType>(BPProgrammableSettings.BEAMWIDTH_BASIS, new EnumSettingValueDefinition<BeamWidthBasisType>(BeamWidthBasisType.Intensity), SettingAccessibility.ReadWrite));
        }

        /// <summary>
        /// A service is created only for a name not yet cached. Its constructor may call back into
        /// this method for other names, such as CausticDataManager asking for
        /// RESULT_SETTINGS_CONTAINER, and those calls are resolved by the same rules.
        /// </summary>
        public override object GetInterfaceX(string interfaceX)
        {
            if (!_interfaceDict.ContainsKey(interfaceX))
            {
                if (interfaceX == "RUN_MANAGER")
                {
                    _interfaceDict[interfaceX] = new BeamPeekRunManager(this);
                }

                if (interfaceX == "CAUSTIC_DATA_MANAGER")
                {
                    _interfaceDict[interfaceX] = new CausticDataManager(this);
                }

                if (interfaceX == "FRAME_ANALYZER")
                {
                    _interfaceDict[interfaceX] = new BeamPeekFrameAnalyzer(this);
                }
                if (interfaceX == "FRAME_CAPTURE")
                {
                    _interfaceDict[interfaceX] = new FrameCapture(this);
                }
                if (interfaceX == "CURVE_FIT_NOTIFIER")
                {
                    _interfaceDict[interfaceX] = new BPCurveFitNotifier(this);
                }

                if (interfaceX == "Z_GENERATOR")
                {
                    _interfaceDict[interfaceX] = new ZGenerator(this);
                }

                if (interfaceX == "DAMAGE_CALCULATOR")
                {
                    _interfaceDict[interfaceX] = new DamageCalculator(this);
                }
            }

            // Results from the base engine are returned without being stored in this dictionary.
            if (!_interfaceDict.ContainsKey(interfaceX)) return base.GetInterfaceX(interfaceX);
            return _interfaceDict[interfaceX];
        }

        /// <summary>
        /// The passed partition id and partition are not used. Every processor is built on the
        /// partition named "Full Frame".
        /// </summary>
        protected override IResultProcessor CreateResultProcessor(string partitionId, IPartition partition)
        {
            return new BPResultProcessor(this, PartitionManager.GetPartition("Full Frame"));
        }
    }
}
