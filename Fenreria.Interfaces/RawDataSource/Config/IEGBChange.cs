using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.RawDataSource.Config
{
    /// <summary>
    /// Told when a camera's exposure, gain, black level or exposure range changes; the
    /// <see cref="IEGB"/> is the sender.
    /// </summary>
    public interface IEGBChange : IServerChange
    {
        void ExposureChanged(object sender);

        void GainChanged(object sender);

        void BlacklevelChanged(object sender);

        void ExposureRangeChanged(object sender);
    }
}
