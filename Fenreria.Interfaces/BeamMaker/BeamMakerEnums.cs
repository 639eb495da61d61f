namespace Fenreria.Interfaces.BeamMaker
{
    /// <summary>
    /// How the software camera generates its beam.
    /// </summary>
    public enum GeneratorType
    {
        Faint
    }

    public enum NoiseDistribution
    {
        None,
        Gaussian
    }

    /// <summary>
    /// Keys of the software camera's trunk besides RAW_DATA_SOURCE and EGB.
    /// </summary>
    public enum BeamMakerInterfaces
    {
        BEAMMAKER,
        HERMITE,
        BM_NOISE,
        BEAMLOCATION
    }
}
