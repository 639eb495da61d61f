namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// The prefix (quantifier) an energy-like unit is shown with, in place of the one the unit
    /// settings give.
    /// </summary>
    public enum EnergyUnitQuantifier
    {
        /// <summary>No prefix: values in the base unit.</summary>
        None,
    }
}
