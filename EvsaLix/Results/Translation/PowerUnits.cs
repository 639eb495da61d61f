/*
 * The units power can be shown in, from nanowatts to kilowatts.
 */
namespace EvsaLix.Results.Translation
{
    public enum PowerUnits
    {
        Nanowatts,
        Microwatts,
        Milliwatts,
        Watts,
        Kilowatts,
    }
}
