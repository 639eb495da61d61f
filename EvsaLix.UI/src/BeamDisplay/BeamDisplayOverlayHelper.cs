/*
 * Abstract base that stores one overlayable target and forwards the public add and update calls to
 * protected abstract overloads that receive that target. Subclasses do the work without keeping a
 * reference of their own.
 */
namespace EvsaLix.UI.BeamDisplay
{
	public abstract class BeamDisplayOverlayHelper
	{
		private readonly IBeamDisplayOverlayable _overlayable;

		protected BeamDisplayOverlayHelper(IBeamDisplayOverlayable overlayable)
		{
			_overlayable = overlayable;
		}

		public void UpdateOverlay(bool forceHide)
		{
			UpdateOverlay(forceHide, _overlayable);
		}

		public void AddToBeamDisplay()
		{
			AddToBeamDisplay(_overlayable);
		}

		protected abstract void AddToBeamDisplay(IBeamDisplayOverlayable overlayable);

		protected abstract void UpdateOverlay(bool forceHide, IBeamDisplayOverlayable overlayable);
	}
}
