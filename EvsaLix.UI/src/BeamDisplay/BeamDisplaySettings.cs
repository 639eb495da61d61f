/*
 * Holds the beam display's color palette choice. It links the choice to a persisted setting under
 * the beam display node and publishes each change to observers. Dispose ends the persistence
 * subscription and completes nothing further.
 */
using System;
using System.Reactive.Subjects;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;

namespace EvsaLix.UI.BeamDisplay
{
	public sealed class BeamDisplaySettings : IBeamDisplaySettings, IDisposable
	{
		public static readonly SettingPath PATH = SettingPath.Create("Views", BEAM_DISPLAY_NODE);

		private const string BEAM_DISPLAY_NODE = "beamDisplay";
		public const string PALETTE_KEY = "palette";

		private Subject<ColorPaletteType>? _colorPaletteTypeSubject;
		private IDisposable? _subscription;

		public BeamDisplaySettings(IPersisterSelector persisterSelector)
		{
			_colorPaletteTypeSubject = new Subject<ColorPaletteType>();
			// Registers the palette key with a getter for the current value, ChangeColorPalette as
			// the setter, and Bright as the default value.
			_subscription = persisterSelector.Setup.Subscribe(
				PATH, PALETTE_KEY,
				() => ColorPaletteType,
				ChangeColorPalette,
				defaultValue: ColorPaletteType.Bright);
		}

		public ColorPaletteType ColorPaletteType { get; private set; }

		public IObservable<ColorPaletteType> ColorPaletteTypeChange => _colorPaletteTypeSubject;

		public void ChangeColorPalette(ColorPaletteType palette)
		{
			// Only a real change updates the value and publishes it, so setting the same palette
			// again emits nothing.
			if (ColorPaletteType != palette)
			{
				ColorPaletteType = palette;
				// After Dispose the subject is null, so changes still update the value but notify
				// no one.
				_colorPaletteTypeSubject?.OnNext(palette);
			}
		}

		public void Dispose()
		{
			_subscription?.Dispose();
			_subscription = null;

			_colorPaletteTypeSubject?.Dispose();
			_colorPaletteTypeSubject = null;
		}
	}
}
