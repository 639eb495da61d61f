/*
 * Relays each IResultChange call to the event of the same name, handing on its value or sender
 * unchanged; with no subscriber a call does nothing.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.ResultEngine
{
    /// <summary>
    /// Turns a result's change calls into events; IsoChange has the result as sender.
    /// </summary>
    public class ResultChangeRouter : MarshalByRefObject, IResultChange
    {
        public event Void_NullableDouble ResultChange;
        public event Void_Object OResultChange;
        public event Void_Object IsoChange;
        public event Void_Object PassedChange;

        /// <summary>
        /// The implementations are explicit, so a method and its event can share a name, and the
        /// calls are reachable only through IResultChange.
        /// </summary>
        void IResultChange.ResultChange(double? value) => ResultChange?.Invoke(value);
        void IResultChange.OResultChange(object value) => OResultChange?.Invoke(value);
        void IResultChange.IsoChange(object sender) => IsoChange?.Invoke(sender);
        void IResultChange.PassedChange(object sender) => PassedChange?.Invoke(sender);
    }
}
