/*
 * Extends the two-dimensional beam display with an optional auto-detected aperture overlay and a
 * square viewing area derived from it. When the static ShowApertureOverlay flag is set at
 * construction time, aperture updates from the adapter are kept. After each frame is processed,
 * the overlay is moved to the latest aperture and ViewingArea is set around it. Otherwise, or when
 * no frame was processed, the overlay is hidden and ViewingArea is null.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using BeamPeek.Interfaces.BeamPeek;
using EvsaLix.Extensions;
using EvsaLix.UI;
using EvsaLix.UI.Adapters;
using EvsaLix.UI.BeamDisplay;
using EvsaLix.UI.ViewModels;

namespace BeamPeek.UI.ViewModels
{
    public class BeamDisplay2DViewModel : TwoDimensionalBeamDisplayViewModel<IBeamDisplayAdapter>
    {
        /// <summary>
        /// Read only in the constructor, so it must be set before the view model is created to have
        /// any effect.
        /// </summary>
        public static bool ShowApertureOverlay = false;

        private static readonly Color CausticColor = Colors.Yellow;

        private BeamDisplayApertureOverlay _lastAperture;

        private static readonly BeamDisplayOverlayIdentifier AutoApertureOverlayName
            = (BeamDisplayOverlayIdentifier)"AutoApertureOverlay";

        private Rect? _viewingArea;

        public BeamDisplay2DViewModel(IBeamDisplayAdapter beamDisplay2DAdapter, IBeamDisplaySettings beamDisplaySettings)
            : base(beamDisplay2DAdapter, beamDisplaySettings)
        {
            IsVisible = true;

            if (ShowApertureOverlay)
            {
                var overlay = new BeamDisplayApertureOverlay(AutoApertureOverlayName,
                    BeamDisplayApertureOverlayType.AutoDetect, new Point(0, 0), 0, 0)
                {
                    StrokeColor = CausticColor
                };
                // Starts as a zero-size aperture at the origin until the adapter reports one; with
                // a frame, that yields a zero-size viewing area and a 0.5 by 0.5 overlay.
                _lastAperture = overlay;
                AddOverlay(overlay);

                // Each reported aperture replaces the stored one; the subscription is disposed
                // together with this view model.
                beamDisplay2DAdapter.AutoApertureChanged
                            .Subscribe(a => _lastAperture = a)
                            .DisposeWith(this);
            }
        }

        public override string Name => "2DBeamDisplay";

        public Rect? ViewingArea
        {
            get { return _viewingArea; }
            private set { UpdateProperty(ref _viewingArea, value); }
        }

        protected override void FinishProcessing(bool hasFrame)
        {
            if (_lastAperture != null && hasFrame)
            {
                // Copied to a local so the whole update uses one aperture even if the subscription
                // replaces the field in the meantime.
                var aperture = _lastAperture;

                // The larger side, rounded up, sets the square's size. Example: width 10.3 and
                // height 7 give 11, then 13.2 after the 20% increase; with its center at (50, 40),
                // the area starts at (43.4, 33.4) and is 13.2 on each side.
                double size;
                if (aperture.Width > aperture.Height)
                {
                    size = Math.Ceiling(aperture.Width);
                }
                else
                {
                    size = Math.Ceiling(aperture.Height);
                }

                // "round the sizes up a bit"
                size *= 1.2; //keeping this 20% larger, to allow better search / dynamic range tuning

                ViewingArea = new Rect(
                     new Point(
                        Math.Round(aperture.Center.X - size / 2, 2),
                        Math.Round(aperture.Center.Y - size / 2, 2)),
                    new Size(size, size));

                UpdateApertureOverlay(AutoApertureOverlayName,
                    o => o.MoveAndResize(aperture.Center,
                                            Math.Max(aperture.Width, .5), Math.Max(aperture.Height, .5),
                                            aperture.Rotation));
                ShowOverlay(AutoApertureOverlayName);
            }
            else
            {
                HideOverlay(AutoApertureOverlayName);
                ViewingArea = null;
            }

            // Base processing runs only after the overlay and viewing area have been updated for
            // this frame.
            base.FinishProcessing(hasFrame);
        }
    }
}
