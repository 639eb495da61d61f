/*
 * Turns the ZLimitChange callback into the ZLimitChanged event so listeners can subscribe with +=.
 * The null check skips the call when nothing is subscribed, and each instance gets its own GUID as
 * UniqueKey.
 */
using BeamPeek.Interfaces.BeamPeek;
using System;

namespace BeamPeek.Interfaces.Common.Routers {
    public class DamageCalculatorRouter : IDamageCalculatorChange {
        public event Events.Void_Object ZLimitChanged;

        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public void ZLimitChange(object sender) {
            if (ZLimitChanged != null) {
                ZLimitChanged(sender);
            }
        }
    }
}
