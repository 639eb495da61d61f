/*
 * Renders a two-dimensional beam display into a bitmap without showing it on screen. It builds a
 * display control from the configuration, lets the caller adjust the hosting grid, and then pushes
 * the display parameters into the control as one frame.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace EvsaLix.UI.BeamDisplay
{
	public class TwoDimensionalBeamDisplayConfiguration
	{
		public BeamDisplayParameters DisplayParameters { get; set; }

		public IReadOnlyList<BeamDisplayOverlay>? Overlays { get; set; }

		public int ColorPaletteOffset { get; set; }

		public ColorPaletteType ColorPalette { get; set; }
	}

	public static class BeamDisplayBitmapBuilder
	{
		public static async Task<BitmapSource> BuildDisplayBitmap(TwoDimensionalBeamDisplayConfiguration configuration, DisplayExportOptions options, Action<Grid>? containerCustomize = null)
		{
			var displayParameters = configuration.DisplayParameters;
			// Parameters without an offset of their own take the configured palette offset.
			displayParameters.Offset ??= configuration.ColorPaletteOffset;
			// Each dimension falls back to the size of the data region when the export options
			// give no size.
			var width = options.Size?.Width ?? displayParameters.DataRegion.Width;
			var height = options.Size?.Height ?? displayParameters.DataRegion.Height;
			var result = await OffscreenRenderer.RenderOffscreen(new Size(width, height), (grid) =>
			{
				var beamDisplay = new TwoDimensionalBeamDisplay
				{
					SyncFrameInline = true,
					Width = grid.Width,
					Height = grid.Height,
					Overlays = configuration.Overlays,
					ColorPaletteScheme = configuration.ColorPalette
				};
				grid.Children.Add(beamDisplay);
				// The template is applied at once, so the control's template parts exist before
				// the customize callback and the frame push run.
				beamDisplay.ApplyTemplate();
				containerCustomize?.Invoke(grid);
				beamDisplay.StreamToDisplay(displayParameters);
			}, options.Dpi)
				.ConfigureAwait(false);
			return result;
		}
	}
}
