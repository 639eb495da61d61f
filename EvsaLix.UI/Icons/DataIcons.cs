namespace EvsaLix.UI.Icons
{
    /// <summary>
    /// The icons of the data views; each style name is the key followed by "IconStyle".
    /// </summary>
    public static class DataIcons
    {
        public static readonly IconDescriptor Results = new(
            nameof(Results),
            "ResultsIconStyle");
    }
}
