/*
 * The units a length can be shown in, from micrometers to inches.
 */
namespace EvsaLix.Results.Translation
{
    public enum LengthUnits
    {
        Micrometers,
        Millimeters,
        Centimeters,
        Meters,
        Inches,
    }
}
