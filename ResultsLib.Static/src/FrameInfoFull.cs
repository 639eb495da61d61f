/*
 * Extends the frame metadata results with width, height, offsets, bits per pixel, gamma and
 * sequence id, and is excluded from the two applications where the base class is allowed. Geometry
 * is scaled by the size and offset of the partition resolved in SetPartitionName. Each value is
 * checked against a cache like the base fields, and the base ReceiveData then runs for the shared
 * results.
 */
namespace ResultsLib.Static
{
	using System;

	using EvsaLix.Application;
	using EvsaLix.Results;

	using Fenreria.Interfaces;
	using Fenreria.Interfaces.RawDataSource.Config;
	using Fenreria.Interfaces.ResultEngine;

	[DisallowedApplications(ApplicationTypes.OSA90FE, ApplicationTypes.Mivelin)]
	public class FrameInfoFull : FrameInfo
	{
		private double? _width;
		private double? _height;
		private double? _offX;
		private double? _offY;
		private double? _bpp;
		private double? _gamma;

		public FrameInfoFull()
		{
			IResult r = this.AddResult("frameInfoWidth", ResultType.IntegralType);
			r.StatisticsSupported = false;
			r = this.AddResult("frameInfoHeight", ResultType.IntegralType);
			r.StatisticsSupported = false;
			r = this.AddResult("frameInfoOffsetX", ResultType.IntegralType);
			r.StatisticsSupported = false;
			r = this.AddResult("frameInfoOffsetY", ResultType.IntegralType);
			r.StatisticsSupported = false;
			r = this.AddResult("frameInfoBitsPerPixel", ResultType.IntegralType);
			r.StatisticsSupported = false;
			r = this.AddResult("frameInfoGamma", ResultType.Unitless);
			r.StatisticsSupported = false;
			r = this.AddResult("frameInfoId", ResultType.IntegralType);
			r.StatisticsSupported = false;
		}

		public override void ReceiveData(IFrame frame, ILineCollection lines)
		{
			// Width is frame width times partition width, rounded to nearest with midpoints going
			// to even; for example, 1600 and 0.5 give 800.
			double? val = Math.Round(frame.Width * this.Partition.Width);
			if (val != this._width)
			{
				this._results["frameInfoWidth"].Value = val;
				this._width = val;
			}

			val = Math.Round(frame.Height * this.Partition.Height);
			if (val != this._height)
			{
				this._results["frameInfoHeight"].Value = val;
				this._height = val;
			}

			// Offset is the rounded partition offset in frame pixels plus the frame's own offset;
			// for example, 1600 x 0.25 + 16 = 416.
			val = Math.Round(frame.Width * this.Partition.OffsetX) + frame.OffsetX;
			if (val != this._offX)
			{
				this._results["frameInfoOffsetX"].Value = val;
				this._offX = val;
			}

			val = Math.Round(frame.Height * this.Partition.OffsetY) + frame.OffsetY;
			if (val != this._offY)
			{
				this.Results["frameInfoOffsetY"].Value = val;
				this._offY = val;
			}

			val = frame.OriginalBitsPerPixel;
			if (val != this._bpp)
			{
				this._results["frameInfoBitsPerPixel"].Value = val;
				this._bpp = val;
			}
			
			val = frame.OriginalGamma;
			if (val != this._gamma)
			{
				this._results["frameInfoGamma"].Value = val;
				this._gamma = val;
			}

			// The sequence id is written on every frame, with no cache.
			this._results["frameInfoId"].Value = frame.SequenceID;

			base.ReceiveData(frame, lines);
		}

		public override void ClearResultValues()
		{
			// Resets this class's caches after the base resets its own.
			base.ClearResultValues();
			this._width = null;
			this._height = null;
			this._offX = null;
			this._offY = null;
			this._bpp = null;
			this._gamma = null;
		}
	}
}
