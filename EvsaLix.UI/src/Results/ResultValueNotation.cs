/*
 * Number display choice for result values: scientific or decimal notation.
 */
namespace EvsaLix.UI.Results
{
    public enum ResultValueNotation
    {
        Scientific,
        Decimal
    }
}
