/*
 * Profile fitting choice: linear, logarithmic, or derived from the data.
 */
namespace EvsaLix.UI.ProfileDisplay
{
    public enum ProfileFitMode
    {
        Linear,
        Logarithmic,
        ComputeFromData
    }
}
