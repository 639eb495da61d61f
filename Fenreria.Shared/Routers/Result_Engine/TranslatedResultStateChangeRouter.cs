using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers.Result_Engine
{
    /// <summary>
    /// Raises each state change of a translator as an event; the translator is the sender.
    /// </summary>
    public class TranslatedResultStateChangeRouter : MarshalByRefObject, ITranslatorStateChange
    {
        public event Void_Object StateChange;

        void ITranslatorStateChange.StateChange(object sender) => StateChange?.Invoke(sender);
    }
}
