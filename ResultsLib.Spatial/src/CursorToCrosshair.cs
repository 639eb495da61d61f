/*
 * Reports the distance between the cursor center and the crosshair center, excluded from the
 * application types the attribute lists. InitializeDependentResults gets both interfaces from the
 * engine and attaches a router to each. It wires tracking handlers for both, but a position
 * handler only for the crosshair, so a crosshair move reruns Calculate while cursor movement alone
 * triggers nothing here. Tracking fields written by the event handlers are read by Calculate,
 * which holds a lock so overlapping runs do not interleave their reads and their write of the
 * result. Dispose detaches both routers.
 */
using System;
using System.Windows;
using EvsaLix.Application;
using EvsaLix.Results;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers.Result_Engine;


namespace ResultsLib.Spatial
{
    [DisallowedApplications(ApplicationTypes.Tree, ApplicationTypes.Interactive, ApplicationTypes.Phosphor)]
    public class CursorToCrosshair : Calculation1D
    {
        private readonly IResult _cursorToCrosshair;
        private ICrosshair _crosshair;
        /// <summary>
        /// The routers are created with the object, so Dispose can always pass them. The
        /// null-conditional calls there skip any interface that setup never obtained.
        /// </summary>
        private readonly CrosshairChangeRouter _crosshairCallback = new CrosshairChangeRouter();
        private CrosshairTracking _crosshairTracking;
        private ICursor _cursor;
        private readonly CursorChangeRouter _cursorCallback = new CursorChangeRouter();
        private CrosshairTracking _cursorTracking;
        /// <summary>
        /// This lock serializes Calculate runs, which can start from crosshair events as well as
        /// from the engine.
        /// </summary>
        private readonly object _calculateLock = new object();


        public CursorToCrosshair()
        {
            Name = "cursorCrossHairDistance";
            DefaultGroup = "spatial";

            _cursorToCrosshair = AddResult("cursorCrossHairDistance", ResultType.Center);
            _cursorToCrosshair.ISO = true;
        }


        public override void Calculate()
        {
            lock (_calculateLock)
            {
                IResult result = _cursorToCrosshair;
                double? center;
                
                // Both must be tracking: a cursor at (3, 4) and a crosshair at (0, 0) give sqrt(9
                // + 16) = 5. If either one is Off, the result is null.
                if (_cursorTracking != CrosshairTracking.Off && _crosshairTracking != CrosshairTracking.Off)
                {
                    var x = _cursor.Center.X - _crosshair.Center.X;
                    var y = _cursor.Center.Y - _crosshair.Center.Y;
                    center = Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
                }
                else
                {
                    center = null;
                }

                result.Value = center;
            }
        }


        public override void Dispose()
        {
            _cursor?.RemoveCallback(_cursorCallback);
            _crosshair?.RemoveCallback(_crosshairCallback);
            base.Dispose();
        }


        public override void InitializeDependentResults()
        {
            _cursor = _engine.GetInterfaceX(ResultEngineInterfaces.Cursor.ToString()) as ICursor;
            if (_cursor == null)
            {
                throw new InvalidOperationException(Name + " calculation is unable to get the cursor");
            }
            _cursor.AddCallback(_cursorCallback);
            _cursorCallback.CursorTrackingChange += CursorTrackingChanged;
            // Each handler is attached before its EventRefresh call, so anything the refresh
            // raises reaches the handler and seeds the tracking field.
            _cursor.EventRefresh(_cursorCallback);

            _crosshair = _engine.GetInterfaceX(ResultEngineInterfaces.Crosshair.ToString()) as ICrosshair;
            _crosshair.AddCallback(_crosshairCallback);
            _crosshairCallback.CrosshairPositionChange += CrosshairPositionChange;
            _crosshairCallback.CrosshairTrackingChange += CrosshairTrackingChanged;
            _crosshair.EventRefresh(_crosshairCallback);
        }


        private void CrosshairPositionChange(Point p)
        {
            Calculate();
        }


        private void CrosshairTrackingChanged(object sender)
        {
            var x = sender as ICrosshair;
            if (x != null)
            {
                _crosshairTracking = x.Tracking;
            }
        }


        private void CursorTrackingChanged(object sender)
        {
            // Only a sender that is an ICursor updates the cursor tracking; any other sender
            // leaves it unchanged.
            var x = sender as ICursor;
            if (x != null)
            {
                _cursorTracking = x.Tracking;
            }
        }
    }
}
