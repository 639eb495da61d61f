namespace EvsaLix.Results
{
    /// <summary>
    /// The kind of value a result holds; its unit and format are the display's concern.
    /// </summary>
    public enum ResultType
    {
        Generic,
        Area,
        Bool,
        CamelTS,
        Center,
        Decibel,
        Double,
        DoublePrecision,
        EfficiencyPercent,
        Energy,
        Float,
        INTARRAY,
        IPoint,
        Int32,
        IntegerPrecision,
        IntegralType,
        LENGTH,
        LinearDimension1D,
        Millisecond,
        PeakPE,
        PeakPower,
        Percent,
        PercentageValue,
        Power,
        PowerDensity,
        Scalar,
        Scalar_nd,
        Size,
        Spatial,
        Unitless,
        Value,
        XY,
        dX,
        dY,
        uJ,
    }
}
