/*
 * Exposes decibel level, DC offset and noise distribution as settable values, each paired with a
 * change observable. The decibel and offset values also come with allowed ranges and defaults.
 */
using System;

namespace BeamPeek.UI.Controllers
{
	public interface INoiseController
	{
		EvsaLix.Extensions.ValueTypes.RangeWithDefault<double> DecibelRange { get; }
		EvsaLix.Extensions.ValueTypes.RangeWithDefault<double> OffsetDCRange { get; }
		double OffsetDC { get; set; }
		IObservable<double> OffsetDCChange { get; }
		double Decibels { get; set; }
		IObservable<double> DecibelsChange { get; }
		Fenreria.Interfaces.BeamMaker.NoiseDistribution NoiseDistribution { get; set; }
		IObservable<Fenreria.Interfaces.BeamMaker.NoiseDistribution> NoiseDistributionChange { get; }

	}
}
