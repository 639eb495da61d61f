/*
 * Saves positional stability results to a text file and loads such a file back into programmable
 * settings. WriteData enables a set of full-aperture result listeners and reads the frame and
 * point list from the WriteToFile settings. It then emits labelled pairs of header and value
 * lines, passing coordinates through the X and Y coordinate translators and the azimuth through
 * the angle translator. ReadData expects exactly that line order and checks each label. It
 * converts each value back to base with the file's own pixel pitch, scale and units, and stores
 * the results under ReadFromFile. Both directions use the current culture's list separator and
 * number format, so a file read under a different culture than the one it was written in may fail
 * to parse.
 */
namespace Fenreria.UI.Client.PositionalStability
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Reactive.Disposables;
	using System.Text;
	using System.Windows;
	using EvsaLix.Configuration;
	using EvsaLix.Extensions;
	using EvsaLix.Results;
	using EvsaLix.Results.Translation;
	using EvsaLix.UI.Results;
	using Fenreria.Interfaces;
	using Fenreria.Interfaces.ResultEngine;
	using Fenreria.Shared;
	using Fenreria.UI.Client.Results;

	/// <summary>
	/// Defines the <see cref="PositionalStabilityDataFileBuilder"/> class.
	/// </summary>
	public class PositionalStabilityDataFileBuilder : DisposableBase, IPositionalStabilityDataFileBuilder
	{
		#region Private Fields

		/// <summary>
		/// Converts orientation values to display form on write and back to base on read; the
		/// constructor looks it up from the results provider by the Angle translator name.
		/// </summary>
		private readonly ITranslateResults _angleTranslator;

		private readonly IOpticalScale _opticalScale;

		private readonly IManageProgrammableSettings _programmableSettingsManager;

		private readonly IResultsProvider _resultsProvider;

		private readonly ITranslationProvider _translationProvider;

		/// <summary>
		/// Both coordinate translators come from the translation provider through an as cast. Every
		/// X or Y conversion in this class, in both directions, goes through them.
		/// </summary>
		private readonly IXCoordTranslator _xCoordTranslator;

		private readonly IYCoordTranslator _yCoordTranslator;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="PositionalStabilityDataFileBuilder"/> class.
		/// </summary>
		/// <param name="programmableSettingsManager">The programmable settings manager.</param>
		/// <param name="resultsProvider">The results manager.</param>
		/// <param name="opticalScale">The optical scale results source.</param>
		/// <param name="translationProvider">The translation provider.</param>
		/// <exception cref="System.ArgumentNullException">
		/// programmableSettingsManager
		/// or
		/// resultsProvider
		/// or
		/// opticalScale
		/// or
		/// translationProvider
		/// </exception>
		public PositionalStabilityDataFileBuilder(
			IManageProgrammableSettings programmableSettingsManager,
			IResultsProvider resultsProvider,
			IOpticalScale opticalScale,
			ITranslationProvider translationProvider)
		{
			this._programmableSettingsManager = programmableSettingsManager ?? throw new ArgumentNullException(nameof(programmableSettingsManager));
			this._resultsProvider = resultsProvider ?? throw new ArgumentNullException(nameof(resultsProvider));
			this._opticalScale = opticalScale ?? throw new ArgumentNullException(nameof(opticalScale));
			this._translationProvider = translationProvider ?? throw new ArgumentNullException(nameof(translationProvider));

			this._angleTranslator = resultsProvider.GetTranslator<ITranslateResults>(ResultTranslatorInterfaces.Angle.ToString());

			this._xCoordTranslator = translationProvider.GetTranslator(ResultType.XCoord) as IXCoordTranslator;
			this._yCoordTranslator = translationProvider.GetTranslator(ResultType.YCoord) as IYCoordTranslator;

			// Enabled once here, before any WriteData call reads ScaleValue into the file's Scale
			// line.
			this._opticalScale.Enabled = true;
		}

		#endregion

		#region Public Methods

		/// <inheritdoc/>
		public void WriteData(Stream stream)
		{
			// Each listener is added to this composite, so all ten are disposed together when
			// writing ends, even if it throws.
			using (var resultListeners = new CompositeDisposable())
			{
				var pixelPitchListener = this._resultsProvider.GetListener(ResultNames.PixelPitch.ForFullAperture(), false);
				pixelPitchListener.DisposeWith(resultListeners);

				var frameResult = this._resultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityFrame.ForFullAperture(), false);
				frameResult.DisposeWith(resultListeners);

				var orientationResult = this._resultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityOrientation.ForFullAperture(), false);
				orientationResult.DisposeWith(resultListeners);

				var lastXr = this._resultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityCentroidX.ForFullAperture(), false);
				lastXr.DisposeWith(resultListeners);

				var lastYr = this._resultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityCentroidY.ForFullAperture(), false);
				lastYr.DisposeWith(resultListeners);

				var centerXr = this._resultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityCentroidMeanX.ForFullAperture(), false);
				centerXr.DisposeWith(resultListeners);

				var centerYr = this._resultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityCentroidMeanY.ForFullAperture(), false);
				centerYr.DisposeWith(resultListeners);

				var deltaSigR = this._resultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityD4Sigma.ForFullAperture(), false);
				deltaSigR.DisposeWith(resultListeners);

				var deltaSigXr = this._resultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityD4SigmaX.ForFullAperture(), false);
				deltaSigXr.DisposeWith(resultListeners);

				var deltaSigYr = this._resultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityD4SigmaY.ForFullAperture(), false);
				deltaSigYr.DisposeWith(resultListeners);

				// Listeners are enabled only after all of them are created, and every Value read
				// below follows these calls.
				pixelPitchListener.Enable();
				frameResult.Enable();
				deltaSigR.Enable();
				orientationResult.Enable();
				lastXr.Enable();
				lastYr.Enable();
				centerXr.Enable();
				centerYr.Enable();
				deltaSigXr.Enable();
				deltaSigYr.Enable();

				// A missing pixel pitch is written as 1; the coordinate, width and azimuth lines
				// below likewise substitute 1 for a missing result.
				var pixels = pixelPitchListener.Value ?? 1;

				// Disposing the writer flushes the text and also closes the caller's stream.
				using (var writer = new StreamWriter(stream, Encoding.UTF8))
				{
					// The WriteToFile entry is added before it is fetched. The frame and the point
					// list must already be present under it, otherwise one of the two checks below
					// throws.
					this._programmableSettingsManager.AddSettings(ProgrammableCalculationNames.WriteToFile.ToString(), null);
					var settings = this._programmableSettingsManager.GetSettings(ProgrammableCalculationNames.WriteToFile.ToString());
					if (!settings.ContainsKey(PositionalStabilitySettings.Points.ToString()))
					{
						throw new InvalidOperationException("Could not find the points settings.");
					}

					if (!settings.ContainsKey(PositionalStabilitySettings.Frame.ToString()))
					{
						throw new InvalidOperationException("Could not find the frame settings.");
					}

					// The separator comes from the current culture, e.g. a comma in en-US, and
					// ReadData splits on the same culture's separator.
					var seprator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
					var sb = new StringBuilder();

					// A value that is not an IFrame gives null; the Width/Height line then holds
					// only the separator, which ReadData rejects when parsing the integers.
					var frame = settings[PositionalStabilitySettings.Frame.ToString()] as IFrame;

					var units = this._translationProvider.Settings.BeamWidthUnits;

					// Each scalar is a label line followed by a value line. ReadData compares the
					// labels verbatim, so label text and order here must stay in step with it.
					sb.Append("Camera Pixel Pitch").AppendLine().Append(pixels).AppendLine();
					sb.Append("Scale").AppendLine().Append(this._opticalScale.ScaleValue).AppendLine();
					sb.Append("Units").AppendLine().Append(units).AppendLine();

					sb.Append("Width").Append(seprator).Append("Height").AppendLine();
					sb.Append(frame?.Width).Append(seprator).Append(frame?.Height).AppendLine();

					sb.Append("Last X").Append(seprator).Append("Last Y").AppendLine();
					// Last values are written as the number, a space, then the unit name;
					// CleanLine strips both when reading.
					sb.Append(this.TranslateX(lastXr.Value ?? 1) + " " + units.ToString()).Append(seprator).Append(this.TranslateY(lastYr.Value ?? 1) + " " + units.ToString()).AppendLine();

					sb.Append("Center X").Append(seprator).Append("Center Y").AppendLine();
					// Center values have no space before the unit name, unlike the Last line. They
					// still parse, because CleanLine removes the unit text wherever it appears.
					sb.Append(this.TranslateX(centerXr.Value ?? 1).ToString(CultureInfo.CurrentCulture) + units.ToString()).Append(seprator).Append(this.TranslateY(centerYr.Value ?? 1).ToString(CultureInfo.CurrentCulture) + units.ToString()).AppendLine();

					sb.Append("Delta X").Append(seprator).Append("Delta Y").Append(seprator).Append("Delta S").AppendLine();
					// The three width values carry no unit suffix, and all three are converted
					// with the X translator.
					sb.Append(this.TranslateX(deltaSigXr.Value ?? 1)).Append(seprator).Append(this.TranslateX(deltaSigYr.Value ?? 1)).Append(seprator).Append(this.TranslateX(deltaSigR.Value ?? 1)).AppendLine();

					sb.Append("Azimuth").AppendLine();
					// The degree sign appended here is removed again by CleanLine when reading.
					sb.Append(this.TranslateAzimuth(orientationResult.Value ?? 1) + "°").AppendLine();

					sb.Append("X").Append(seprator).Append("Y").AppendLine();
					// If the value is not an enumerable of Point, only the X/Y header is written.
					// Otherwise each point is translated like the Last and Center coordinates, one
					// row per point.
					var points = settings[PositionalStabilitySettings.Points.ToString()] as IEnumerable<Point>;
					if (points != null)
					{
						foreach (var point in points)
						{
							sb.Append(this.TranslateX(point.X)).Append(seprator).Append(this.TranslateY(point.Y)).AppendLine();
						}
					}

					// The whole text is built first and written in one call, so any throw above
					// leaves nothing written to the stream.
					writer.Write(sb);
				}
			}
		}

		/// <inheritdoc/>
		public void ReadData(Stream stream)
		{
			// Disposing the reader closes the caller's stream. The default encoding detection
			// accepts the UTF-8 that WriteData writes.
			using (var reader = new StreamReader(stream))
			{
				var listSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
				var settings = new PersistentStateDictionary();

				var line = reader.ReadLine();
				if (line != "Camera Pixel Pitch")
				{
					ThrowInvalidFileError();
				}

				// Pixel pitch and scale are parsed with the current culture, matching how
				// WriteData formatted them.
				if (!double.TryParse(reader.ReadLine(), out var pixelPitch))
				{
					ThrowInvalidFileError();
				}

				line = reader.ReadLine();
				if (line != "Scale")
				{
					ThrowInvalidFileError();
				}

				if (!double.TryParse(reader.ReadLine(), out var opticalScale))
				{
					ThrowInvalidFileError();
				}

				line = reader.ReadLine();
				if (line != "Units")
				{
					ThrowInvalidFileError();
				}

				// The raw unit text is kept for three uses: it is parsed into a LengthUnits value
				// for the conversions, stripped from value lines by CleanLine, and stored as is in
				// the settings.
				var lineitem = reader.ReadLine();
				var units = UnitHelper.GetLengthUnitFromString(lineitem);

				line = reader.ReadLine();
				if (line != "Width" + listSeparator + "Height")
				{
					ThrowInvalidFileError();
				}

				line = reader.ReadLine();
				if (string.IsNullOrEmpty(line))
				{
					ThrowInvalidFileError();
				}

				// ThrowInvalidFileError always throws, so the null guards never change the
				// outcome. A line such as "640,480" splits into exactly two parts; any other count
				// is rejected.
				var parts = line?.Split(listSeparator.ToCharArray());
				if (parts == null || parts.Length != 2)
				{
					ThrowInvalidFileError();
				}

				if (!int.TryParse(parts != null ? parts[0] : null, out var width))
				{
					ThrowInvalidFileError();
				}

				if (!int.TryParse(parts != null ? parts[1] : null, out var height))
				{
					ThrowInvalidFileError();
				}

				// The frame takes the file's pixel pitch on both axes and is flagged as holding
				// data.
				var frame = new Frame(width, height);
				frame.PixelScaleXum = pixelPitch;
				frame.PixelScaleYum = pixelPitch;
				frame.HasData = true;

				// Y values are converted with an origin of Height - 1 and X values with 0, e.g. a
				// 640 by 480 frame gives 479 for Y. Every coordinate below uses these same
				// origins.
				var orginCenterY = frame.Height - 1.0;
				var orginCenterX = 0.0;

				line = reader.ReadLine();
				if (line != "Last X" + listSeparator + "Last Y")
				{
					ThrowInvalidFileError();
				}

				line = reader.ReadLine();
				// Value lines are not checked up front like the labels. A missing line, a short
				// split or a bad number surfaces as whatever exception CleanLine, indexing or
				// double.Parse raises, not as the invalid-format message.
				parts = this.CleanLine(line, lineitem).Split(listSeparator.ToCharArray());
				var pX = this.TranslateXToBase(double.Parse(parts[0]), orginCenterX, units, pixelPitch, opticalScale);
				var pY = this.TranslateYToBase(double.Parse(parts[1]), orginCenterY, units, pixelPitch, opticalScale);

				line = reader.ReadLine();
				if (line != "Center X" + listSeparator + "Center Y")
				{
					ThrowInvalidFileError();
				}

				line = reader.ReadLine();
				parts = this.CleanLine(line, lineitem).Split(listSeparator.ToCharArray());
				var cX = this.TranslateXToBase(double.Parse(parts[0]), orginCenterX, units, pixelPitch, opticalScale);
				var cY = this.TranslateYToBase(double.Parse(parts[1]), orginCenterY, units, pixelPitch, opticalScale);

				line = reader.ReadLine();
				if (line != "Delta X" + listSeparator + "Delta Y" + listSeparator + "Delta S")
				{
					ThrowInvalidFileError();
				}

				line = reader.ReadLine();
				parts = this.CleanLine(line, lineitem).Split(listSeparator.ToCharArray());
				var dX = this.TranslateXToBase(double.Parse(parts[0]), orginCenterX, units, pixelPitch, opticalScale);
				// All three widths go back through the X translator with the X origin, mirroring
				// how they were written.
				var dY = this.TranslateXToBase(double.Parse(parts[1]), orginCenterX, units, pixelPitch, opticalScale);
				var dS = this.TranslateXToBase(double.Parse(parts[2]), orginCenterX, units, pixelPitch, opticalScale);

				line = reader.ReadLine();
				if (line != "Azimuth")
				{
					ThrowInvalidFileError();
				}

				line = reader.ReadLine();
				// The azimuth is converted back to base, as it was translated when written.
				var angle = this._angleTranslator.TranslateToBase(double.Parse(this.CleanLine(line, lineitem)));

				// The loop starts from the azimuth line and skips lines up to the X/Y header.
				// Reaching end of stream throws, and that exception or any read error is rethrown
				// with the same invalid-format message.
				try
				{
					while (line != "X" + listSeparator + "Y")
					{
						line = reader.ReadLine();
						if (line == null)
						{
							ThrowInvalidFileError();
						}
					}
				}
				catch (Exception)
				{
					throw new InvalidOperationException("Invalid data file format");
				}

				var points = new Queue<Point>();

				// Each remaining line up to end of stream is read as an X, Y pair and converted
				// back with the same origins as the Last and Center values. The queue keeps the
				// points in file order.
				while ((line = reader.ReadLine()) != null)
				{
					parts = line.Split(listSeparator.ToCharArray());
					points.Enqueue(new Point(
						this.TranslateXToBase(double.Parse(parts[0]), orginCenterX, units, pixelPitch, opticalScale),
						this.TranslateYToBase(double.Parse(parts[1]), orginCenterY, units, pixelPitch, opticalScale)));
				}

				reader.Close();

				// Keys are filled only after the whole file has parsed, so a failure anywhere
				// above means this call adds no ReadFromFile entry.
				settings.Add(PositionalStabilitySettings.Units.ToString(), lineitem);
				settings.Add(PositionalStabilitySettings.Frame.ToString(), frame);
				settings.Add(PositionalStabilitySettings.Px.ToString(), pX);
				settings.Add(PositionalStabilitySettings.Py.ToString(), pY);
				settings.Add(PositionalStabilitySettings.Cx.ToString(), cX);
				settings.Add(PositionalStabilitySettings.Cy.ToString(), cY);
				settings.Add(PositionalStabilitySettings.Dx.ToString(), dX);
				settings.Add(PositionalStabilitySettings.Dy.ToString(), dY);
				settings.Add(PositionalStabilitySettings.Ds.ToString(), dS);
				settings.Add(PositionalStabilitySettings.Theta.ToString(), angle);
				settings.Add(PositionalStabilitySettings.Points.ToString(), points);

				// The Units entry holds the raw unit text from the file, not the parsed
				// LengthUnits value.
				this._programmableSettingsManager.AddSettings(ProgrammableCalculationNames.ReadFromFile.ToString(), settings);
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// ReadData uses this for every label and value check, so all those failures carry one
		/// message.
		/// </summary>
		private static void ThrowInvalidFileError()
		{
			throw new InvalidOperationException("Invalid data file format");
		}

		/// <summary>
		/// Strips the unit text, every space and the degree sign, e.g. "12.5 mm" with units "mm"
		/// becomes "12.5". The list separator is kept, so the result can still be split.
		/// </summary>
		private string CleanLine(string line, string units)
		{
			var sb = new StringBuilder(line);
			sb.Replace(units, string.Empty);
			sb.Replace(" ", string.Empty);
			sb.Replace("°", string.Empty);
			return sb.ToString();
		}

		private double TranslateAzimuth(double value)
		{
			return this._angleTranslator.Translate(value);
		}

		/// <summary>
		/// The one-argument Translate methods turn base values into display values for writing. The
		/// ToBase overloads invert that using the origin, units, pixel pitch and scale read from
		/// the file.
		/// </summary>
		private double TranslateX(double value)
		{
			return this._xCoordTranslator.Translate(value);
		}

		private double TranslateXToBase(double value, double originCenterX, LengthUnits units, double pixelPitch, double opticalScale)
		{
			return this._xCoordTranslator.TranslateToBase(value, originCenterX, units, pixelPitch, opticalScale);
		}

		private double TranslateY(double value)
		{
			return this._yCoordTranslator.Translate(value);
		}

		private double TranslateYToBase(double value, double originCenterY, LengthUnits units, double pixelPitch, double opticalScale)
		{
			return this._yCoordTranslator.TranslateToBase(value, originCenterY, units, pixelPitch, opticalScale);
		}
		#endregion
	}
}
