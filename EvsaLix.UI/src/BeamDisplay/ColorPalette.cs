/*
 * Maps a chosen ColorPaletteType to an array of RGB entries and works out the numeric range that
 * the palette covers. The constructor gets the array from GetColorByteArray. That method returns
 * either one of the static tables shared by all instances or, for Fire and Ice, a fresh array read
 * from the top pixel row of a bitmap resource. The constructor then narrows maxValue, stores
 * minValue and offset, and divides the span between MinValue and MaxValue by ColorsCount - 2 to
 * get Step. Callers read the colors through GetColors as a read-only span, so the shared static
 * tables cannot be written through it. Every member is set once in the constructor and never
 * changed afterwards.
 */
using System;
using System.Drawing;
using EvsaLix.UI.Client;

namespace EvsaLix.UI.BeamDisplay
{
	/// <summary>
	/// Immutable palette description: one color array plus the range figures derived from it at
	/// construction. Two instances built with the same table type share one array, while Fire and
	/// Ice instances each hold their own.
	/// </summary>
	public class ColorPalette {
		/// <summary>
		/// The order of the assignments matters. _colors must be set before ColorsCount reads its
		/// length, and both MaxValue and ColorsCount must be set before Step uses them. Worked
		/// example with GrayScale, minValue 0, maxValue 1000 and offset 10: GrayScale8 has 8
		/// entries, so ColorsCount is 8. MaxValue is 1000 - 1000 / 256 - 10 = 1000 - 3 - 10 = 987,
		/// and Step is (987 - 0) / (8 - 2) = 164.5.
		/// </summary>
		public ColorPalette(ColorPaletteType colorPaletteType, int minValue, int maxValue, int offset) {
			// Every later field that depends on the palette length reads it from this array, so it
			// has to be assigned first.
			this._colors = GetColorByteArray(colorPaletteType);
			this.Type = colorPaletteType;
			this.MinValue = minValue;
			// Integer division removes maxValue / 256 from the top, which is 0 for any value below
			// 256, 1 for 256 and 3 for 1000; offset is then subtracted. Math.Max keeps the result
			// at 1 or more, so maxValue 0 with offset 0, or an offset larger than maxValue, gives
			// 1. C# division truncates toward zero, so a negative maxValue such as -300 loses -1
			// and becomes -299 before the clamp raises it to 1.
			this.MaxValue = Math.Max(maxValue - maxValue / 256 - offset, 1);
			// Offset is stored exactly as passed; it has already been taken off MaxValue above,
			// but MinValue is never shifted by it.
			this.Offset = offset;
			// Counts every entry of the selected array, including leading or trailing entries that
			// differ from the run of colors between them.
			this.ColorsCount = this._colors.Length;
			// Both operands are cast to double so the fractional part of Step survives, as in the
			// 164.5 of the constructor example. The range is split into ColorsCount - 2 intervals,
			// not ColorsCount - 1. If minValue is larger than the narrowed MaxValue, for example
			// minValue 50 and maxValue 40, Step comes out negative.
			this.Step = (double)(this.MaxValue - this.MinValue) / (double)(this.ColorsCount - 2);
		}

		/// <summary>
		/// Holds the type that was asked for, even when GetColorByteArray fell back to the Far
		/// table for a value it does not list.
		/// </summary>
		public ColorPaletteType Type { get; }

		/// <summary>
		/// Stored exactly as passed; unlike MaxValue it is neither reduced nor clamped.
		/// </summary>
		public int MinValue { get; }

		/// <summary>
		/// Not the maxValue argument itself but the reduced value from the constructor, which is
		/// never below 1.
		/// </summary>
		public int MaxValue { get; }

		public int Offset { get; }

		/// <summary>
		/// Width of one palette interval, in the same units as MinValue and MaxValue, kept as a
		/// double so it can be fractional.
		/// </summary>
		public double Step { get; }

		/// <summary>
		/// Equals the length of the selected array; for Fire and Ice that is the width of the
		/// source bitmap, so replacing the image changes this value and therefore Step.
		/// </summary>
		public int ColorsCount { get; }

		/// <summary>
		/// Wraps _colors without copying it. For every type except Fire and Ice the array is a
		/// static table shared by all instances, and handing it out read-only stops one caller from
		/// changing the colors for all the others.
		/// </summary>
		public ReadOnlySpan<ColorPaletteEntry> GetColors() {
			return this._colors;
		}

		/// <summary>
		/// Reads only the top row (y = 0) of the bitmap, one entry per column from left to right.
		/// The palette order therefore follows the image's horizontal order, and its length equals
		/// the image width. Alpha is dropped and only R, G and B are kept. A new array is built on
		/// every call.
		/// </summary>
		private static ColorPaletteEntry[] BuildPaletteArayFromBitmap(Bitmap bitmap) {
			// The loop bound and the array size both come from the bitmap width, so every slot is
			// written exactly once.
			int length = bitmap.Width;
			ColorPaletteEntry[] colors = new ColorPaletteEntry[bitmap.Width];

			for (int i = 0; i < length; i++) {
				// Height is never read, so any rows below the first do not affect the palette.
				var color1 = bitmap.GetPixel(i, 0);
				// Components go in R, G, B order, the same order the static tables below use.
				colors[i] = new ColorPaletteEntry(color1.R, color1.G, color1.B);
			}

			return colors;
		}

		/// <summary>
		/// Selects the color array for a type. Static tables are returned by reference, so every
		/// instance of the same type points at the same array. Fire and Ice instead build a new
		/// array from a bitmap resource on each call.
		/// </summary>
		private static ColorPaletteEntry[] GetColorByteArray(ColorPaletteType type) {
			switch (type) {
			case ColorPaletteType.Far:
				// Far is listed explicitly even though the default branch returns the same table.
				return ColorPalette.FarBeamColors45;
			case ColorPaletteType.GrayScale:
				return ColorPalette.GrayScale8;
			case ColorPaletteType.GreyScale:
				return ColorPalette.GreyScale64;
			// Water is the palette the displays offer as "Green".
			case ColorPaletteType.Water:
			// Water has no body of its own and falls through to this case, so Water and GreenScale
			// get the very same array.
			case ColorPaletteType.GreenScale:
				return ColorPalette.GreenScale128;
			case ColorPaletteType.Fire:
				// Fire and Ice have no built-in table; their colors come from the top row of a
				// bitmap resource.
				return ColorPalette.BuildPaletteArayFromBitmap(Resource.fire);
			case ColorPaletteType.Ice:
				return ColorPalette.BuildPaletteArayFromBitmap(Resource.ice);
			case ColorPaletteType.Rainbow:
				return ColorPalette.RainbowBeamWatch;
			case ColorPaletteType.AutoRemoved:
				return ColorPalette.AutoRemoved64;
			// Any value not listed above, including an integer cast to the enum outside its
			// defined members, gets the Far table instead of an exception.
			default:
				return ColorPalette.FarBeamColors45;
			}
		}

		/// <summary>
		/// Table used for Far and for the default branch. Its first entry, grey (64, 64, 64), and
		/// its last, white (255, 255, 255), differ from the gradient between them. That gradient
		/// runs from dark purple through magenta, blue, cyan, green and yellow to red.
		/// </summary>
		private static readonly ColorPaletteEntry[] FarBeamColors45 = new ColorPaletteEntry[] {
			new ColorPaletteEntry(64, 64, 64),
			new ColorPaletteEntry(40, 0, 60),
			new ColorPaletteEntry(50, 0, 70),
			new ColorPaletteEntry(60, 0, 80),
			new ColorPaletteEntry(70, 0, 85),
			new ColorPaletteEntry(80, 0, 90),
			new ColorPaletteEntry(95, 0, 100),
			new ColorPaletteEntry(105, 0, 110),
			new ColorPaletteEntry(115, 0, 115),
			new ColorPaletteEntry(125, 0, 115),
			new ColorPaletteEntry(140, 0, 115),
			new ColorPaletteEntry(155, 0, 115),
			new ColorPaletteEntry(170, 0, 115),
			new ColorPaletteEntry(185, 0, 115),
			new ColorPaletteEntry(200, 0, 125),
			new ColorPaletteEntry(210, 0, 135),
			new ColorPaletteEntry(220, 0, 150),
			new ColorPaletteEntry(220, 0, 180),
			new ColorPaletteEntry(205, 0, 200),
			new ColorPaletteEntry(205, 0, 230),
			new ColorPaletteEntry(190, 0, 255),
			new ColorPaletteEntry(170, 0, 255),
			new ColorPaletteEntry(150, 0, 255),
			new ColorPaletteEntry(130, 0, 255),
			new ColorPaletteEntry(110, 0, 255),
			new ColorPaletteEntry(80, 0, 255),
			new ColorPaletteEntry(40, 0, 255),
			new ColorPaletteEntry(0, 0, 255),
			new ColorPaletteEntry(0, 0, 245),
			new ColorPaletteEntry(0, 0, 235),
			new ColorPaletteEntry(0, 0, 225),
			new ColorPaletteEntry(0, 0, 215),
			new ColorPaletteEntry(0, 0, 205),
			new ColorPaletteEntry(0, 35, 205),
			new ColorPaletteEntry(0, 50, 205),
			new ColorPaletteEntry(0, 65, 205),
			new ColorPaletteEntry(0, 80, 205),
			new ColorPaletteEntry(0, 95, 205),
			new ColorPaletteEntry(0, 105, 210),
			new ColorPaletteEntry(0, 115, 220),
			new ColorPaletteEntry(0, 125, 225),
			new ColorPaletteEntry(0, 125, 235),
			new ColorPaletteEntry(0, 135, 240),
			new ColorPaletteEntry(0, 145, 250),
			new ColorPaletteEntry(0, 155, 255),
			new ColorPaletteEntry(0, 170, 255),
			new ColorPaletteEntry(0, 185, 255),
			new ColorPaletteEntry(0, 195, 255),
			new ColorPaletteEntry(0, 210, 255),
			new ColorPaletteEntry(0, 230, 255),
			new ColorPaletteEntry(0, 245, 255),
			new ColorPaletteEntry(0, 255, 235),
			new ColorPaletteEntry(0, 255, 220),
			new ColorPaletteEntry(0, 255, 180),
			new ColorPaletteEntry(0, 255, 140),
			new ColorPaletteEntry(0, 255, 80),
			new ColorPaletteEntry(0, 255, 0),
			new ColorPaletteEntry(0, 240, 0),
			new ColorPaletteEntry(0, 235, 0),
			new ColorPaletteEntry(0, 230, 0),
			new ColorPaletteEntry(0, 225, 0),
			new ColorPaletteEntry(0, 220, 0),
			new ColorPaletteEntry(0, 215, 0),
			new ColorPaletteEntry(0, 210, 0),
			new ColorPaletteEntry(0, 205, 0),
			new ColorPaletteEntry(0, 200, 0),
			new ColorPaletteEntry(0, 195, 0),
			new ColorPaletteEntry(0, 190, 0),
			new ColorPaletteEntry(30, 195, 0),
			new ColorPaletteEntry(35, 200, 0),
			new ColorPaletteEntry(40, 205, 0),
			new ColorPaletteEntry(50, 210, 0),
			new ColorPaletteEntry(70, 215, 0),
			new ColorPaletteEntry(90, 220, 0),
			new ColorPaletteEntry(118, 225, 0),
			new ColorPaletteEntry(137, 230, 0),
			new ColorPaletteEntry(156, 234, 0),
			new ColorPaletteEntry(174, 238, 0),
			new ColorPaletteEntry(191, 241, 0),
			new ColorPaletteEntry(207, 245, 0),
			new ColorPaletteEntry(221, 248, 0),
			new ColorPaletteEntry(233, 250, 0),
			new ColorPaletteEntry(242, 252, 0),
			new ColorPaletteEntry(249, 254, 0),
			new ColorPaletteEntry(254, 255, 0),
			new ColorPaletteEntry(255, 255, 0),
			new ColorPaletteEntry(255, 254, 0),
			new ColorPaletteEntry(255, 252, 0),
			new ColorPaletteEntry(255, 249, 0),
			new ColorPaletteEntry(255, 244, 0),
			new ColorPaletteEntry(255, 238, 0),
			new ColorPaletteEntry(255, 231, 0),
			new ColorPaletteEntry(255, 223, 0),
			new ColorPaletteEntry(255, 215, 0),
			new ColorPaletteEntry(255, 206, 0),
			new ColorPaletteEntry(255, 196, 0),
			new ColorPaletteEntry(255, 187, 0),
			new ColorPaletteEntry(255, 177, 0),
			new ColorPaletteEntry(255, 168, 0),
			new ColorPaletteEntry(255, 160, 0),
			new ColorPaletteEntry(255, 152, 0),
			new ColorPaletteEntry(255, 145, 0),
			new ColorPaletteEntry(255, 139, 0),
			new ColorPaletteEntry(255, 134, 0),
			new ColorPaletteEntry(255, 131, 0),
			new ColorPaletteEntry(255, 129, 0),
			new ColorPaletteEntry(255, 128, 0),
			new ColorPaletteEntry(255, 127, 0),
			new ColorPaletteEntry(255, 125, 0),
			new ColorPaletteEntry(255, 122, 0),
			new ColorPaletteEntry(255, 117, 0),
			new ColorPaletteEntry(255, 111, 0),
			new ColorPaletteEntry(255, 104, 0),
			new ColorPaletteEntry(255, 96, 0),
			new ColorPaletteEntry(255, 87, 0),
			new ColorPaletteEntry(255, 78, 0),
			new ColorPaletteEntry(255, 69, 0),
			new ColorPaletteEntry(255, 59, 0),
			new ColorPaletteEntry(255, 50, 0),
			new ColorPaletteEntry(255, 41, 0),
			new ColorPaletteEntry(255, 32, 0),
			new ColorPaletteEntry(255, 24, 0),
			new ColorPaletteEntry(255, 17, 0),
			new ColorPaletteEntry(255, 11, 0),
			new ColorPaletteEntry(255, 6, 0),
			new ColorPaletteEntry(255, 3, 0),
			new ColorPaletteEntry(255, 1, 0),
			new ColorPaletteEntry(255, 0, 0),
			new ColorPaletteEntry(255, 0, 1),
			new ColorPaletteEntry(255, 255, 255)
		};

		/// <summary>
		/// Shared by GreenScale and Water. Between a grey first entry (112, 112, 112) and a yellow
		/// last entry (255, 255, 0), red and blue stay at 0 while green rises from 0 to 254 in
		/// small steps.
		/// </summary>
		private static readonly ColorPaletteEntry[] GreenScale128 = new ColorPaletteEntry[] {
			new ColorPaletteEntry(112, 112, 112),
			new ColorPaletteEntry(0, 0, 0),
			new ColorPaletteEntry(0, 2, 0),
			new ColorPaletteEntry(0, 4, 0),
			new ColorPaletteEntry(0, 6, 0),
			new ColorPaletteEntry(0, 8, 0),
			new ColorPaletteEntry(0, 10, 0),
			new ColorPaletteEntry(0, 12, 0),
			new ColorPaletteEntry(0, 14, 0),
			new ColorPaletteEntry(0, 16, 0),
			new ColorPaletteEntry(0, 18, 0),
			new ColorPaletteEntry(0, 20, 0),
			new ColorPaletteEntry(0, 22, 0),
			new ColorPaletteEntry(0, 24, 0),
			new ColorPaletteEntry(0, 26, 0),
			new ColorPaletteEntry(0, 28, 0),
			new ColorPaletteEntry(0, 30, 0),
			new ColorPaletteEntry(0, 32, 0),
			new ColorPaletteEntry(0, 34, 0),
			new ColorPaletteEntry(0, 36, 0),
			new ColorPaletteEntry(0, 38, 0),
			new ColorPaletteEntry(0, 40, 0),
			new ColorPaletteEntry(0, 42, 0),
			new ColorPaletteEntry(0, 44, 0),
			new ColorPaletteEntry(0, 46, 0),
			new ColorPaletteEntry(0, 48, 0),
			new ColorPaletteEntry(0, 50, 0),
			new ColorPaletteEntry(0, 52, 0),
			new ColorPaletteEntry(0, 54, 0),
			new ColorPaletteEntry(0, 56, 0),
			new ColorPaletteEntry(0, 58, 0),
			new ColorPaletteEntry(0, 60, 0),
			new ColorPaletteEntry(0, 62, 0),
			new ColorPaletteEntry(0, 64, 0),
			new ColorPaletteEntry(0, 66, 0),
			new ColorPaletteEntry(0, 68, 0),
			new ColorPaletteEntry(0, 70, 0),
			new ColorPaletteEntry(0, 72, 0),
			new ColorPaletteEntry(0, 74, 0),
			new ColorPaletteEntry(0, 76, 0),
			new ColorPaletteEntry(0, 78, 0),
			new ColorPaletteEntry(0, 80, 0),
			new ColorPaletteEntry(0, 82, 0),
			new ColorPaletteEntry(0, 84, 0),
			new ColorPaletteEntry(0, 86, 0),
			new ColorPaletteEntry(0, 88, 0),
			new ColorPaletteEntry(0, 90, 0),
			new ColorPaletteEntry(0, 92, 0),
			new ColorPaletteEntry(0, 94, 0),
			new ColorPaletteEntry(0, 96, 0),
			new ColorPaletteEntry(0, 98, 0),
			new ColorPaletteEntry(0, 100, 0),
			new ColorPaletteEntry(0, 102, 0),
			new ColorPaletteEntry(0, 104, 0),
			new ColorPaletteEntry(0, 106, 0),
			new ColorPaletteEntry(0, 108, 0),
			new ColorPaletteEntry(0, 110, 0),
			new ColorPaletteEntry(0, 112, 0),
			new ColorPaletteEntry(0, 114, 0),
			new ColorPaletteEntry(0, 116, 0),
			new ColorPaletteEntry(0, 118, 0),
			new ColorPaletteEntry(0, 120, 0),
			new ColorPaletteEntry(0, 122, 0),
			new ColorPaletteEntry(0, 124, 0),
			new ColorPaletteEntry(0, 126, 0),
			new ColorPaletteEntry(0, 128, 0),
			new ColorPaletteEntry(0, 130, 0),
			new ColorPaletteEntry(0, 132, 0),
			new ColorPaletteEntry(0, 134, 0),
			new ColorPaletteEntry(0, 136, 0),
			new ColorPaletteEntry(0, 138, 0),
			new ColorPaletteEntry(0, 140, 0),
			new ColorPaletteEntry(0, 142, 0),
			new ColorPaletteEntry(0, 144, 0),
			new ColorPaletteEntry(0, 146, 0),
			new ColorPaletteEntry(0, 148, 0),
			new ColorPaletteEntry(0, 148, 0),
			new ColorPaletteEntry(0, 152, 0),
			new ColorPaletteEntry(0, 154, 0),
			new ColorPaletteEntry(0, 156, 0),
			new ColorPaletteEntry(0, 158, 0),
			new ColorPaletteEntry(0, 160, 0),
			new ColorPaletteEntry(0, 162, 0),
			new ColorPaletteEntry(0, 164, 0),
			new ColorPaletteEntry(0, 166, 0),
			new ColorPaletteEntry(0, 168, 0),
			new ColorPaletteEntry(0, 170, 0),
			new ColorPaletteEntry(0, 172, 0),
			new ColorPaletteEntry(0, 174, 0),
			new ColorPaletteEntry(0, 176, 0),
			new ColorPaletteEntry(0, 178, 0),
			new ColorPaletteEntry(0, 180, 0),
			new ColorPaletteEntry(0, 182, 0),
			new ColorPaletteEntry(0, 184, 0),
			new ColorPaletteEntry(0, 186, 0),
			new ColorPaletteEntry(0, 188, 0),
			new ColorPaletteEntry(0, 190, 0),
			new ColorPaletteEntry(0, 192, 0),
			new ColorPaletteEntry(0, 194, 0),
			new ColorPaletteEntry(0, 196, 0),
			new ColorPaletteEntry(0, 198, 0),
			new ColorPaletteEntry(0, 200, 0),
			new ColorPaletteEntry(0, 202, 0),
			new ColorPaletteEntry(0, 204, 0),
			new ColorPaletteEntry(0, 206, 0),
			new ColorPaletteEntry(0, 208, 0),
			new ColorPaletteEntry(0, 210, 0),
			new ColorPaletteEntry(0, 212, 0),
			new ColorPaletteEntry(0, 214, 0),
			new ColorPaletteEntry(0, 216, 0),
			new ColorPaletteEntry(0, 218, 0),
			new ColorPaletteEntry(0, 220, 0),
			new ColorPaletteEntry(0, 222, 0),
			new ColorPaletteEntry(0, 224, 0),
			new ColorPaletteEntry(0, 226, 0),
			new ColorPaletteEntry(0, 228, 0),
			new ColorPaletteEntry(0, 230, 0),
			new ColorPaletteEntry(0, 232, 0),
			new ColorPaletteEntry(0, 234, 0),
			new ColorPaletteEntry(0, 236, 0),
			new ColorPaletteEntry(0, 238, 0),
			new ColorPaletteEntry(0, 240, 0),
			new ColorPaletteEntry(0, 242, 0),
			new ColorPaletteEntry(0, 244, 0),
			new ColorPaletteEntry(0, 246, 0),
			new ColorPaletteEntry(0, 248, 0),
			new ColorPaletteEntry(0, 250, 0),
			new ColorPaletteEntry(0, 252, 0),
			new ColorPaletteEntry(0, 254, 0),
			new ColorPaletteEntry(255, 255, 0)
		};

		/// <summary>
		/// Used for GreyScale. A bluish grey first entry (59, 74, 92) and a red last entry (255, 0,
		/// 0) bracket a ramp of equal R, G and B values from 0 to 252 in steps of 4.
		/// </summary>
		private static readonly ColorPaletteEntry[] GreyScale64 = new ColorPaletteEntry[] {
			new ColorPaletteEntry(59, 74, 92),
			new ColorPaletteEntry(0, 0, 0),
			new ColorPaletteEntry(4, 4, 4),
			new ColorPaletteEntry(8, 8, 8),
			new ColorPaletteEntry(12, 12, 12),
			new ColorPaletteEntry(16, 16, 16),
			new ColorPaletteEntry(20, 20, 20),
			new ColorPaletteEntry(24, 24, 24),
			new ColorPaletteEntry(28, 28, 28),
			new ColorPaletteEntry(32, 32, 32),
			new ColorPaletteEntry(36, 36, 36),
			new ColorPaletteEntry(40, 40, 40),
			new ColorPaletteEntry(44, 44, 44),
			new ColorPaletteEntry(48, 48, 48),
			new ColorPaletteEntry(52, 52, 52),
			new ColorPaletteEntry(56, 56, 56),
			new ColorPaletteEntry(60, 60, 60),
			new ColorPaletteEntry(64, 64, 64),
			new ColorPaletteEntry(68, 68, 68),
			new ColorPaletteEntry(72, 72, 72),
			new ColorPaletteEntry(76, 76, 76),
			new ColorPaletteEntry(80, 80, 80),
			new ColorPaletteEntry(84, 84, 84),
			new ColorPaletteEntry(88, 88, 88),
			new ColorPaletteEntry(92, 92, 92),
			new ColorPaletteEntry(96, 96, 96),
			new ColorPaletteEntry(100, 100, 100),
			new ColorPaletteEntry(104, 104, 104),
			new ColorPaletteEntry(108, 108, 108),
			new ColorPaletteEntry(112, 112, 112),
			new ColorPaletteEntry(116, 116, 116),
			new ColorPaletteEntry(120, 120, 120),
			new ColorPaletteEntry(124, 124, 124),
			new ColorPaletteEntry(128, 128, 128),
			new ColorPaletteEntry(132, 132, 132),
			new ColorPaletteEntry(136, 136, 136),
			new ColorPaletteEntry(140, 140, 140),
			new ColorPaletteEntry(144, 144, 144),
			new ColorPaletteEntry(148, 148, 148),
			new ColorPaletteEntry(152, 152, 152),
			new ColorPaletteEntry(156, 156, 156),
			new ColorPaletteEntry(160, 160, 160),
			new ColorPaletteEntry(164, 164, 164),
			new ColorPaletteEntry(168, 168, 168),
			new ColorPaletteEntry(172, 172, 172),
			new ColorPaletteEntry(176, 176, 176),
			new ColorPaletteEntry(180, 180, 180),
			new ColorPaletteEntry(184, 184, 184),
			new ColorPaletteEntry(188, 188, 188),
			new ColorPaletteEntry(192, 192, 192),
			new ColorPaletteEntry(196, 196, 196),
			new ColorPaletteEntry(200, 200, 200),
			new ColorPaletteEntry(204, 204, 204),
			new ColorPaletteEntry(208, 208, 208),
			new ColorPaletteEntry(212, 212, 212),
			new ColorPaletteEntry(216, 216, 216),
			new ColorPaletteEntry(220, 220, 220),
			new ColorPaletteEntry(224, 224, 224),
			new ColorPaletteEntry(228, 228, 228),
			new ColorPaletteEntry(232, 232, 232),
			new ColorPaletteEntry(236, 236, 236),
			new ColorPaletteEntry(240, 240, 240),
			new ColorPaletteEntry(244, 244, 244),
			new ColorPaletteEntry(248, 248, 248),
			new ColorPaletteEntry(252, 252, 252),
			new ColorPaletteEntry(255, 0, 0)
		};

		/// <summary>
		/// Used for GrayScale, which is a different enum value from GreyScale and picks a different
		/// table. It holds eight greys from (32, 32, 32) up to white, so ColorsCount is 8 and Step
		/// divides the range by 6.
		/// </summary>
		private static readonly ColorPaletteEntry[] GrayScale8 = new ColorPaletteEntry[] {
			new ColorPaletteEntry(32, 32, 32),
			new ColorPaletteEntry(64, 64, 64),
			new ColorPaletteEntry(96, 96, 96),
			new ColorPaletteEntry(128, 128, 128),
			new ColorPaletteEntry(160, 160, 160),
			new ColorPaletteEntry(192, 192, 192),
			new ColorPaletteEntry(224, 224, 224),
			new ColorPaletteEntry(255, 255, 255)
		};

		/// <summary>
		/// Used for AutoRemoved. It has the same first and last entries as the GreyScale table,
		/// (59, 74, 92) and (255, 0, 0). Between them, red and blue climb together from black
		/// toward violet while green stays at 0.
		/// </summary>
		private static readonly ColorPaletteEntry[] AutoRemoved64 = new ColorPaletteEntry[] {
			new ColorPaletteEntry(59, 74, 92),
			new ColorPaletteEntry(0, 0, 0),
			new ColorPaletteEntry(2, 0, 3),
			new ColorPaletteEntry(5, 0, 7),
			new ColorPaletteEntry(7, 0, 11),
			new ColorPaletteEntry(10, 0, 15),
			new ColorPaletteEntry(13, 0, 19),
			new ColorPaletteEntry(15, 0, 23),
			new ColorPaletteEntry(18, 0, 27),
			new ColorPaletteEntry(21, 0, 31),
			new ColorPaletteEntry(23, 0, 35),
			new ColorPaletteEntry(26, 0, 39),
			new ColorPaletteEntry(29, 0, 43),
			new ColorPaletteEntry(31, 0, 47),
			new ColorPaletteEntry(34, 0, 51),
			new ColorPaletteEntry(37, 0, 55),
			new ColorPaletteEntry(39, 0, 59),
			new ColorPaletteEntry(42, 0, 63),
			new ColorPaletteEntry(45, 0, 67),
			new ColorPaletteEntry(47, 0, 71),
			new ColorPaletteEntry(50, 0, 75),
			new ColorPaletteEntry(53, 0, 79),
			new ColorPaletteEntry(55, 0, 83),
			new ColorPaletteEntry(58, 0, 87),
			new ColorPaletteEntry(61, 0, 91),
			new ColorPaletteEntry(63, 0, 95),
			new ColorPaletteEntry(66, 0, 99),
			new ColorPaletteEntry(69, 0, 103),
			new ColorPaletteEntry(71, 0, 107),
			new ColorPaletteEntry(74, 0, 111),
			new ColorPaletteEntry(77, 0, 115),
			new ColorPaletteEntry(79, 0, 119),
			new ColorPaletteEntry(82, 0, 123),
			new ColorPaletteEntry(85, 0, 127),
			new ColorPaletteEntry(87, 0, 131),
			new ColorPaletteEntry(90, 0, 135),
			new ColorPaletteEntry(92, 0, 139),
			new ColorPaletteEntry(95, 0, 143),
			new ColorPaletteEntry(98, 0, 147),
			new ColorPaletteEntry(100, 0, 151),
			new ColorPaletteEntry(103, 0, 155),
			new ColorPaletteEntry(106, 0, 159),
			new ColorPaletteEntry(108, 0, 163),
			new ColorPaletteEntry(111, 0, 167),
			new ColorPaletteEntry(114, 0, 171),
			new ColorPaletteEntry(116, 0, 175),
			new ColorPaletteEntry(119, 0, 179),
			new ColorPaletteEntry(122, 0, 183),
			new ColorPaletteEntry(124, 0, 187),
			new ColorPaletteEntry(127, 0, 191),
			new ColorPaletteEntry(130, 0, 195),
			new ColorPaletteEntry(132, 0, 199),
			new ColorPaletteEntry(135, 0, 203),
			new ColorPaletteEntry(138, 0, 207),
			new ColorPaletteEntry(140, 0, 211),
			new ColorPaletteEntry(143, 0, 215),
			new ColorPaletteEntry(146, 0, 219),
			new ColorPaletteEntry(148, 0, 223),
			new ColorPaletteEntry(151, 0, 227),
			new ColorPaletteEntry(154, 0, 231),
			new ColorPaletteEntry(156, 0, 235),
			new ColorPaletteEntry(159, 0, 239),
			new ColorPaletteEntry(162, 0, 243),
			new ColorPaletteEntry(164, 0, 247),
			new ColorPaletteEntry(167, 0, 251),
			new ColorPaletteEntry(255, 0, 0)
		};

		/// <summary>
		/// Used for Rainbow. It starts at black (0, 0, 0), with no separate leading entry, and
		/// passes through purple, blue, green, yellow and red. It then fades toward white and ends
		/// at (255, 255, 255).
		/// </summary>
		private static readonly ColorPaletteEntry[] RainbowBeamWatch = new ColorPaletteEntry[] {
			new ColorPaletteEntry(0, 0, 0),
			new ColorPaletteEntry(4, 0, 4),
			new ColorPaletteEntry(8, 0, 8),
			new ColorPaletteEntry(12, 0, 12),
			new ColorPaletteEntry(16, 0, 16),
			new ColorPaletteEntry(20, 0, 20),
			new ColorPaletteEntry(24, 0, 24),
			new ColorPaletteEntry(28, 0, 28),
			new ColorPaletteEntry(32, 0, 32),
			new ColorPaletteEntry(36, 0, 36),
			new ColorPaletteEntry(40, 0, 40),
			new ColorPaletteEntry(44, 0, 44),
			new ColorPaletteEntry(48, 0, 48),
			new ColorPaletteEntry(52, 0, 52),
			new ColorPaletteEntry(56, 0, 56),
			new ColorPaletteEntry(60, 0, 60),
			new ColorPaletteEntry(64, 0, 64),
			new ColorPaletteEntry(68, 0, 67),
			new ColorPaletteEntry(72, 0, 72),
			new ColorPaletteEntry(76, 0, 76),
			new ColorPaletteEntry(80, 0, 80),
			new ColorPaletteEntry(84, 0, 84),
			new ColorPaletteEntry(88, 0, 88),
			new ColorPaletteEntry(92, 0, 92),
			new ColorPaletteEntry(96, 0, 96),
			new ColorPaletteEntry(100, 0, 100),
			new ColorPaletteEntry(104, 0, 104),
			new ColorPaletteEntry(108, 0, 108),
			new ColorPaletteEntry(112, 0, 112),
			new ColorPaletteEntry(116, 0, 116),
			new ColorPaletteEntry(120, 0, 120),
			new ColorPaletteEntry(124, 0, 124),
			new ColorPaletteEntry(128, 0, 128),
			new ColorPaletteEntry(124, 0, 132),
			new ColorPaletteEntry(120, 0, 136),
			new ColorPaletteEntry(116, 0, 140),
			new ColorPaletteEntry(112, 0, 144),
			new ColorPaletteEntry(108, 0, 148),
			new ColorPaletteEntry(104, 0, 152),
			new ColorPaletteEntry(100, 0, 156),
			new ColorPaletteEntry(96, 0, 160),
			new ColorPaletteEntry(92, 0, 164),
			new ColorPaletteEntry(88, 0, 168),
			new ColorPaletteEntry(84, 0, 172),
			new ColorPaletteEntry(80, 0, 176),
			new ColorPaletteEntry(76, 0, 180),
			new ColorPaletteEntry(72, 0, 184),
			new ColorPaletteEntry(68, 0, 188),
			new ColorPaletteEntry(64, 0, 192),
			new ColorPaletteEntry(60, 0, 196),
			new ColorPaletteEntry(56, 0, 200),
			new ColorPaletteEntry(52, 0, 204),
			new ColorPaletteEntry(48, 0, 208),
			new ColorPaletteEntry(44, 0, 212),
			new ColorPaletteEntry(40, 0, 216),
			new ColorPaletteEntry(36, 0, 220),
			new ColorPaletteEntry(32, 0, 224),
			new ColorPaletteEntry(28, 0, 228),
			new ColorPaletteEntry(24, 0, 232),
			new ColorPaletteEntry(20, 0, 236),
			new ColorPaletteEntry(16, 0, 240),
			new ColorPaletteEntry(12, 0, 244),
			new ColorPaletteEntry(8, 0, 248),
			new ColorPaletteEntry(4, 0, 252),
			new ColorPaletteEntry(0, 0, 255),
			new ColorPaletteEntry(0, 4, 252),
			new ColorPaletteEntry(0, 8, 248),
			new ColorPaletteEntry(0, 12, 244),
			new ColorPaletteEntry(0, 16, 240),
			new ColorPaletteEntry(0, 20, 236),
			new ColorPaletteEntry(0, 24, 232),
			new ColorPaletteEntry(0, 28, 228),
			new ColorPaletteEntry(0, 32, 224),
			new ColorPaletteEntry(0, 36, 220),
			new ColorPaletteEntry(0, 40, 216),
			new ColorPaletteEntry(0, 44, 212),
			new ColorPaletteEntry(0, 48, 208),
			new ColorPaletteEntry(0, 52, 204),
			new ColorPaletteEntry(0, 56, 200),
			new ColorPaletteEntry(0, 60, 196),
			new ColorPaletteEntry(0, 64, 192),
			new ColorPaletteEntry(0, 68, 188),
			new ColorPaletteEntry(0, 72, 184),
			new ColorPaletteEntry(0, 76, 180),
			new ColorPaletteEntry(0, 80, 176),
			new ColorPaletteEntry(0, 84, 172),
			new ColorPaletteEntry(0, 88, 168),
			new ColorPaletteEntry(0, 92, 164),
			new ColorPaletteEntry(0, 96, 160),
			new ColorPaletteEntry(0, 100, 156),
			new ColorPaletteEntry(0, 104, 152),
			new ColorPaletteEntry(0, 108, 148),
			new ColorPaletteEntry(0, 112, 144),
			new ColorPaletteEntry(0, 116, 140),
			new ColorPaletteEntry(0, 120, 136),
			new ColorPaletteEntry(0, 124, 132),
			new ColorPaletteEntry(0, 128, 128),
			new ColorPaletteEntry(0, 132, 124),
			new ColorPaletteEntry(0, 136, 120),
			new ColorPaletteEntry(0, 140, 116),
			new ColorPaletteEntry(0, 144, 112),
			new ColorPaletteEntry(0, 148, 108),
			new ColorPaletteEntry(0, 152, 104),
			new ColorPaletteEntry(0, 156, 100),
			new ColorPaletteEntry(0, 160, 96),
			new ColorPaletteEntry(0, 164, 92),
			new ColorPaletteEntry(0, 168, 88),
			new ColorPaletteEntry(0, 172, 84),
			new ColorPaletteEntry(0, 176, 80),
			new ColorPaletteEntry(0, 180, 76),
			new ColorPaletteEntry(0, 184, 72),
			new ColorPaletteEntry(0, 188, 68),
			new ColorPaletteEntry(0, 192, 64),
			new ColorPaletteEntry(0, 196, 60),
			new ColorPaletteEntry(0, 200, 56),
			new ColorPaletteEntry(0, 204, 52),
			new ColorPaletteEntry(0, 208, 48),
			new ColorPaletteEntry(0, 212, 44),
			new ColorPaletteEntry(0, 216, 40),
			new ColorPaletteEntry(0, 220, 36),
			new ColorPaletteEntry(0, 224, 32),
			new ColorPaletteEntry(0, 228, 28),
			new ColorPaletteEntry(0, 232, 24),
			new ColorPaletteEntry(0, 236, 20),
			new ColorPaletteEntry(0, 240, 16),
			new ColorPaletteEntry(0, 244, 12),
			new ColorPaletteEntry(0, 248, 8),
			new ColorPaletteEntry(0, 252, 4),
			new ColorPaletteEntry(0, 255, 0),
			new ColorPaletteEntry(4, 255, 0),
			new ColorPaletteEntry(8, 255, 0),
			new ColorPaletteEntry(12, 255, 0),
			new ColorPaletteEntry(16, 255, 0),
			new ColorPaletteEntry(20, 255, 0),
			new ColorPaletteEntry(24, 255, 0),
			new ColorPaletteEntry(28, 255, 0),
			new ColorPaletteEntry(32, 255, 0),
			new ColorPaletteEntry(36, 255, 0),
			new ColorPaletteEntry(40, 255, 0),
			new ColorPaletteEntry(44, 255, 0),
			new ColorPaletteEntry(48, 255, 0),
			new ColorPaletteEntry(16, 255, 0),
			new ColorPaletteEntry(16, 255, 0),
			new ColorPaletteEntry(16, 255, 0),
			new ColorPaletteEntry(64, 255, 0),
			new ColorPaletteEntry(68, 255, 0),
			new ColorPaletteEntry(72, 255, 0),
			new ColorPaletteEntry(76, 255, 0),
			new ColorPaletteEntry(80, 255, 0),
			new ColorPaletteEntry(84, 255, 0),
			new ColorPaletteEntry(88, 255, 0),
			new ColorPaletteEntry(92, 255, 0),
			new ColorPaletteEntry(96, 255, 0),
			new ColorPaletteEntry(100, 255, 0),
			new ColorPaletteEntry(104, 255, 0),
			new ColorPaletteEntry(108, 255, 0),
			new ColorPaletteEntry(112, 255, 0),
			new ColorPaletteEntry(116, 255, 0),
			new ColorPaletteEntry(120, 255, 0),
			new ColorPaletteEntry(124, 255, 0),
			new ColorPaletteEntry(128, 255, 0),
			new ColorPaletteEntry(132, 255, 0),
			new ColorPaletteEntry(136, 255, 0),
			new ColorPaletteEntry(140, 255, 0),
			new ColorPaletteEntry(144, 255, 0),
			new ColorPaletteEntry(148, 255, 0),
			new ColorPaletteEntry(152, 255, 0),
			new ColorPaletteEntry(156, 255, 0),
			new ColorPaletteEntry(160, 255, 0),
			new ColorPaletteEntry(164, 255, 0),
			new ColorPaletteEntry(168, 255, 0),
			new ColorPaletteEntry(172, 255, 0),
			new ColorPaletteEntry(176, 255, 0),
			new ColorPaletteEntry(180, 255, 0),
			new ColorPaletteEntry(184, 255, 0),
			new ColorPaletteEntry(188, 255, 0),
			new ColorPaletteEntry(192, 255, 0),
			new ColorPaletteEntry(196, 255, 0),
			new ColorPaletteEntry(200, 255, 0),
			new ColorPaletteEntry(204, 255, 0),
			new ColorPaletteEntry(208, 255, 0),
			new ColorPaletteEntry(212, 255, 0),
			new ColorPaletteEntry(216, 255, 0),
			new ColorPaletteEntry(220, 255, 0),
			new ColorPaletteEntry(224, 255, 0),
			new ColorPaletteEntry(228, 255, 0),
			new ColorPaletteEntry(232, 255, 0),
			new ColorPaletteEntry(236, 255, 0),
			new ColorPaletteEntry(240, 255, 0),
			new ColorPaletteEntry(244, 255, 0),
			new ColorPaletteEntry(248, 255, 0),
			new ColorPaletteEntry(252, 255, 0),
			new ColorPaletteEntry(255, 255, 0),
			new ColorPaletteEntry(255, 248, 0),
			new ColorPaletteEntry(255, 240, 0),
			new ColorPaletteEntry(255, 232, 0),
			new ColorPaletteEntry(255, 224, 0),
			new ColorPaletteEntry(255, 216, 0),
			new ColorPaletteEntry(255, 208, 0),
			new ColorPaletteEntry(255, 200, 0),
			new ColorPaletteEntry(255, 192, 0),
			new ColorPaletteEntry(255, 184, 0),
			new ColorPaletteEntry(255, 176, 0),
			new ColorPaletteEntry(255, 168, 0),
			new ColorPaletteEntry(255, 160, 0),
			new ColorPaletteEntry(255, 152, 0),
			new ColorPaletteEntry(255, 144, 0),
			new ColorPaletteEntry(255, 136, 0),
			new ColorPaletteEntry(255, 128, 0),
			new ColorPaletteEntry(255, 120, 0),
			new ColorPaletteEntry(255, 112, 0),
			new ColorPaletteEntry(255, 104, 0),
			new ColorPaletteEntry(255, 96, 0),
			new ColorPaletteEntry(255, 88, 0),
			new ColorPaletteEntry(255, 80, 0),
			new ColorPaletteEntry(255, 72, 0),
			new ColorPaletteEntry(255, 64, 0),
			new ColorPaletteEntry(255, 56, 0),
			new ColorPaletteEntry(255, 48, 0),
			new ColorPaletteEntry(255, 40, 0),
			new ColorPaletteEntry(255, 32, 0),
			new ColorPaletteEntry(255, 24, 0),
			new ColorPaletteEntry(255, 16, 0),
			new ColorPaletteEntry(255, 8, 0),
			new ColorPaletteEntry(255, 0, 0),
			new ColorPaletteEntry(255, 8, 8),
			new ColorPaletteEntry(255, 16, 16),
			new ColorPaletteEntry(255, 24, 24),
			new ColorPaletteEntry(255, 32, 32),
			new ColorPaletteEntry(255, 40, 40),
			new ColorPaletteEntry(255, 48, 48),
			new ColorPaletteEntry(255, 56, 56),
			new ColorPaletteEntry(255, 64, 64),
			new ColorPaletteEntry(255, 72, 72),
			new ColorPaletteEntry(255, 80, 80),
			new ColorPaletteEntry(255, 88, 88),
			new ColorPaletteEntry(255, 96, 96),
			new ColorPaletteEntry(255, 104, 104),
			new ColorPaletteEntry(255, 112, 112),
			new ColorPaletteEntry(255, 120, 120),
			new ColorPaletteEntry(255, 128, 128),
			new ColorPaletteEntry(255, 136, 136),
			new ColorPaletteEntry(255, 144, 144),
			new ColorPaletteEntry(255, 152, 152),
			new ColorPaletteEntry(255, 160, 160),
			new ColorPaletteEntry(255, 168, 168),
			new ColorPaletteEntry(255, 176, 176),
			new ColorPaletteEntry(255, 184, 184),
			new ColorPaletteEntry(255, 192, 192),
			new ColorPaletteEntry(255, 200, 200),
			new ColorPaletteEntry(255, 208, 208),
			new ColorPaletteEntry(255, 216, 216),
			new ColorPaletteEntry(255, 224, 224),
			new ColorPaletteEntry(255, 232, 232),
			new ColorPaletteEntry(255, 240, 240),
			new ColorPaletteEntry(255, 255, 255)
		};

		/// <summary>
		/// Assigned once in the constructor and handed to callers only as a read-only span through
		/// GetColors. For table-backed types it is the same array object in every instance, and for
		/// Fire and Ice it is a private copy built from the bitmap.
		/// </summary>
		private readonly ColorPaletteEntry[] _colors;
	}
}
