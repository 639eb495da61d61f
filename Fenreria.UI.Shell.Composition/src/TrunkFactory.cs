/*
 * Builds core logic trunks on request, keyed by CoreLogicType. Register wraps each creator
 * delegate in a transient SimpleInjector producer. Each Get method then asks that producer for a
 * fresh instance and casts it to the requested interface. A type must be registered before it is
 * requested.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Composition;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Controllers;
using SimpleInjector;

namespace Fenreria.UI.Shell.Composition
{
    internal class TrunkFactory : ITrunkFactory
    {
        private readonly CompositionGraph _compositionGraph;

        private readonly Dictionary<CoreLogicType, InstanceProducer> _producers = new Dictionary<CoreLogicType, InstanceProducer>();

        public TrunkFactory(CompositionGraph compositionGraph)
        {
            _compositionGraph = compositionGraph;
        }

        public ICoreLogicTrunk GetTrunk(CoreLogicType coreLogicType)
        {
            // An unregistered type throws KeyNotFoundException. An instance that lacks the
            // requested interface throws InvalidCastException at the cast.
            object instance = _producers[coreLogicType].GetInstance();
            return (ICoreLogicTrunk) instance;
        }

        public ISupportGetInterfaceX GetSupportInterface(CoreLogicType coreLogicType)
        {
            object instance = _producers[coreLogicType].GetInstance();
            return (ISupportGetInterfaceX) instance;
        }

        public ISupportServerChange GetSupportServer(CoreLogicType coreLogicType)
        {
            object instance = _producers[coreLogicType].GetInstance();
            return (ISupportServerChange) instance;
        }

        public void Register(CoreLogicType type, Func<object> instanceCreator)
        {
            // Transient lifestyle means each GetInstance call runs instanceCreator again, so two
            // Get calls never share an instance.
            Registration p = Lifestyle.Transient.CreateRegistration(instanceCreator, _compositionGraph);

            InstanceProducer producer = new InstanceProducer(typeof(object), p);
            // Dictionary.Add throws ArgumentException if the same type is registered twice.
            _producers.Add(type, producer);
        }
    }
}
