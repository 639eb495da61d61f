using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.BeamMaker
{
    /// <summary>
    /// Told when a setting of an INoise (the sender) changes.
    /// </summary>
    public interface INoiseChange : IServerChange
    {
        void NoiseDBChanged(object sender);

        void OffsetDCChanged(object sender);

        void NoiseTypeChanged(object sender);
    }
}
