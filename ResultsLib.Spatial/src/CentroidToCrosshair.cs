/*
 * Reports the straight-line distance between the beam centroid and the crosshair center as a
 * single result, in any application type the attribute does not exclude. The constructor registers
 * the result. InitializeDependentResults takes centroidX and centroidY from other calculations and
 * subscribes a router to the engine's crosshair. After that, router events keep the stored
 * tracking state current and rerun Calculate whenever the crosshair moves. Dispose detaches the
 * router before the base cleanup.
 */
using System;
using System.Windows;
using EvsaLix.Application;
using EvsaLix.Results;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;


namespace ResultsLib.Spatial
{
    [DisallowedApplications(ApplicationTypes.Tree, ApplicationTypes.Interactive, ApplicationTypes.Phosphor)]
    public class CentroidToCrosshair : Calculation
    {
        private readonly IResult _centroidToCrosshair;
        private IResult _centroidX;
        private IResult _centroidY;
        private ICrosshair _crosshair;
        private CrosshairChangeRouter _crosshairRouter;
        private CrosshairTracking _crosshairTracking;


        public CentroidToCrosshair()
        {
            Name = "centroidCrossHairDistance";
            DefaultGroup = "spatial";

            _centroidToCrosshair = AddResult("centroidCrossHairDistance", ResultType.Center);
            _centroidToCrosshair.ISO = true;
        }


        public override void Calculate()
        {
            IResult result = _centroidToCrosshair;
            // The distance is sqrt(dx² + dy²): a centroid at (10, 4) and a crosshair center at (7,
            // 0) give sqrt(9 + 16) = 5. While tracking is Off, or while either centroid coordinate
            // has no value, the result is null.
            result.Value = _crosshairTracking != CrosshairTracking.Off && _centroidX.Value.HasValue && _centroidY.Value.HasValue ? Math.Sqrt(Math.Pow(_centroidX.Value.Value - _crosshair.Center.X, 2.0) + Math.Pow(_centroidY.Value.Value - _crosshair.Center.Y, 2.0)) : (double?) null;
        }


        public override void Dispose()
        {
            // Both checks cover Dispose running before InitializeDependentResults has set the
            // crosshair and the router.
            if (_crosshair != null && _crosshairRouter != null)
            {
                _crosshair.RemoveCallback(_crosshairRouter);
            }
            base.Dispose();
        }


        public override void InitializeDependentResults()
        {
            _centroidX = GetDependentResult("centroidX");
            _centroidY = GetDependentResult("centroidY");

            _crosshair = _engine.GetInterfaceX(ResultEngineInterfaces.Crosshair.ToString()) as ICrosshair;
            // A missing crosshair makes setup fail at once, so Calculate never reads the crosshair
            // center through a null reference.
            if (_crosshair == null)
            {
                throw new InvalidOperationException(Name + " calculation is unable to get the crosshair.");
            }
            _crosshairRouter = new CrosshairChangeRouter();
            _crosshair.AddCallback(_crosshairRouter);
            _crosshairRouter.CrosshairTrackingChange += CrosshairTrackingChange;
            _crosshairRouter.CrosshairPositionChange += CrosshairPositionChange;
            // The handlers are attached before EventRefresh is called with the router, so anything
            // the refresh raises already reaches them.
            _crosshair.EventRefresh(_crosshairRouter);
        }


        private void CrosshairPositionChange(Point p)
        {
            Calculate();
        }


        private void CrosshairTrackingChange(object sender)
        {
            // Only a sender that is an ICrosshair updates the stored tracking; events from any
            // other sender are ignored.
            if (sender is ICrosshair)
            {
                _crosshairTracking = ((ICrosshair) sender).Tracking;
            }
        }
    }
}
