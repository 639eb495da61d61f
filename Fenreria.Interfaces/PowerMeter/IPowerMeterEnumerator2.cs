using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PowerMeter
{
    /// <summary>
    /// A power meter enumerator that tells its callbacks when it has listed the meters.
    /// </summary>
    public interface IPowerMeterEnumerator2 : IPowerMeterEnumerator, ISupportServerChange
    {
    }
}
