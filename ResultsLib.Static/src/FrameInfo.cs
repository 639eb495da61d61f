/*
 * Turns the metadata of each received frame into results, all without statistics: timestamp, pixel
 * scale, binning, shift, comment, exposure, gain, black level and multitap status. ReceiveData
 * writes the timestamp and comment on every frame. It writes each other value only when it differs
 * from a cached copy of the last value written. ClearResultValues nulls those caches, so the next
 * frame writes everything again. Calculate does nothing, since all work happens in ReceiveData.
 * SetPartitionName resolves the partition that a subclass reads, and Configure hides three results
 * in the two applications the attribute allows.
 */
namespace ResultsLib.Static
{
	using System;

	using EvsaLix.Application;
	using EvsaLix.Results;

	using Fenreria.Interfaces;
	using Fenreria.Interfaces.RawDataSource.Config;
	using Fenreria.Interfaces.ResultEngine;

	using Fenreria.Shared;

	using Fenreria.ResultEngine;
	using Fenreria.TreePattern.Interfaces;

	/// <summary>
	/// FrameInfo calculation class.
	/// </summary>
	[AllowedApplications(ApplicationTypes.OSA90FE, ApplicationTypes.Mivelin)]
	public class FrameInfo : Calculation, IApplicationConfigurable
	{
		public const string FrameInfoName = "FrameInfo";

		private double? _shift;
		private double? _scale;
		private double? _binning;
		private double? _exposureStamp;
		private double? _gainStamp;
		private double? _blackLevelStamp;
		private MultiTapStatus? _multitap;

		/// <summary>
		/// Null until SetPartitionName resolves it; FrameInfoFull reads it for frame geometry.
		/// </summary>
		protected IPartition Partition { get; private set; }

		public FrameInfo()
		{
			this.Name          = FrameInfoName;
			this.DefaultGroup  = "frameInfo";

			IResult r = null;

			r = this.AddResult("frameInfoTimestamp", ResultType.CamelTS);
			r.StatisticsSupported = false;
			r = this.AddResult("frameInfoPixelScale", ResultType.LinearDimension1D);
			r.StatisticsSupported = false;
			r = this.AddResult("frameInfoBinning", ResultType.IntegralType);
			r.StatisticsSupported = false;
			r = this.AddResult("Shift", ResultType.Unitless);
			r.StatisticsSupported = false;
			r.Hide();
			r = this.AddResult("frameInfoComment", ResultType.Generic);
			r.StatisticsSupported = false;
			r = this.AddResult("frameInfoExposure", ResultType.Millisecond);
			r.StatisticsSupported = false;
			r = this.AddResult("frameInfoGain", ResultType.Decibel);
			r.StatisticsSupported = false;
			r = this.AddResult("frameInfoBlackLevel", ResultType.Percent);
			r.StatisticsSupported = false;
			r = this.AddResult("frameInfoMultitap", ResultType.Generic);
			r.StatisticsSupported = false;
		}

		public override void SetPartitionName(ISupportInterfaceX engine, string partitionName)
		{
			// The engine lookup key is the Partition interface name, a dot, then the partition
			// name; a missing partition throws before the base call runs.
			this.Partition = (IPartition)engine.GetInterfaceX(ResultEngineInterfaces.Partition.ToString() + "." + partitionName);

			if (this.Partition == null)
			{
				throw new System.InvalidOperationException("FrameInfo unable to find the needed partition: " + partitionName);
			}
			base.SetPartitionName(engine, partitionName);
		}

		public override void ReceiveData(IFrame frame, ILineCollection lines)
		{
			double? val = 0;

			this._results["frameInfoTimestamp"].Value = frame.TimeStamp.ToBinary();

			// Update Shift if value changed
			val = frame.NormalizedShift;
			// Nullable comparison: the null cache differs from any non-null value, so the first
			// frame writes Shift, while a null value matching a null cache is skipped.
			if (val != this._shift)
			{
				this._results["Shift"].Value = val;
				this._shift = val;
			}

			// Update Binning if value changed
			val = frame.BinningX;
			if (val != this._binning)
			{
				this._results["frameInfoBinning"].Value = val;
				this._binning = val;
			}

			// Pixel scale is binning times the frame's X pixel scale; for example, binning 2 and
			// 3.45 gives 6.9. It relies on val still holding binning, and it is null when either
			// factor is null.
			double? scale = val * frame.PixelScaleXum;
			if (scale != this._scale)
			{
				this._results["frameInfoPixelScale"].Value = scale;
				this._scale = scale;
			}

			this._results["frameInfoComment"].OValue = frame.Comment;

			val = frame.ExposureStamp;
			if (val != this._exposureStamp)
			{
				// Negative stamps are published as null; for example, -1 clears the exposure
				// result. The raw value is cached, so a repeated -1 is not rewritten.
				this._results["frameInfoExposure"].Value = val >= 0 ? val : null;
				this._exposureStamp = val;
			}

			val = frame.GainStamp;
			if (val != this._gainStamp)
			{
				this._results["frameInfoGain"].Value = val >= 0 ? val : null;
				this._gainStamp = val;
			}

			val = frame.BlacklevelStamp;
			if (val != this._blackLevelStamp)
			{
				this._results["frameInfoBlackLevel"].Value = val >= 0 ? val : null;
				this._blackLevelStamp = val;
			}

			// Frames without the metadata interface leave the last multitap result untouched.
			IFrameMetadata md = frame as IFrameMetadata;
			if (md != null)
			{
				MultiTapStatus? multiTapStatus = md.GetMetadata<MultiTapStatus>(FrameMetadataKeys.Multitap);

				if (multiTapStatus != this._multitap)
				{
					// NoMetadata is shown as three dashes; other statuses appear by their enum
					// name.
					if (multiTapStatus == MultiTapStatus.NoMetadata)
					{
						this._results["frameInfoMultitap"].OValue = "---";
					}
					else
					{
						this._results["frameInfoMultitap"].OValue = multiTapStatus.ToString();
					}
					this._multitap = multiTapStatus;
				}
			}
		}

		public override void ClearResultValues()
		{
			base.ClearResultValues();

			this._shift = null;
			this._binning = null;
			this._scale = null;
			this._exposureStamp = null;
			this._gainStamp = null;
			this._blackLevelStamp = null;
			this._multitap = null;
		}

		public override void Calculate()
		{
		}

		public void Configure(ApplicationTypes application)
		{
			if (application != ApplicationTypes.OSA90FE && application != ApplicationTypes.Mivelin)
			{
				return;
			}

			this.Results["frameInfoTimestamp"].Hide();
			this.Results["frameInfoPixelScale"].Hide();
			this.Results["frameInfoBinning"].Hide();
		}
	}
}
