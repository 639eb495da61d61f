/*
 * Relays curve-fit availability to the FitAvailableChange event as a bool rather than a sender.
 * The interface marks FitAvailable OneWay, so a remote caller doesn't wait for the handlers, and
 * the GUID key is set once at construction.
 */
using BeamPeek.Interfaces;
using BeamPeek.Interfaces.ResultEngine;
using Fenreria.TreePattern;
using System;

namespace BeamPeekCommon.Routers {
    
    public class FitAvailableRouter : SingletonRefObject, IBPCurveFitAvailable {
        public FitAvailableRouter() { }
        public event Events.Void_Bool FitAvailableChange;

        private string _uniqueKey = Guid.NewGuid().ToString();
        public string UniqueKey {
            get { return _uniqueKey; }
        }

        public void FitAvailable(bool available) {
            if (FitAvailableChange != null) {
                FitAvailableChange(available);
            }
        }
    }
}
