namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// Translates one result's fluences (energy or power per area).
    /// </summary>
    public interface IFluenceTranslator : ITranslateResults
    {
        /// <summary>
        /// The prefix the units are shown with instead of the one the unit settings give; null to
        /// follow the settings.
        /// </summary>
        EnergyUnitQuantifier? QuantifierOverride { get; set; }
    }
}
