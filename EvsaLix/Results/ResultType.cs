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
        CoordinateX,
        CoordinateY,
        DateTime,
        Decibel,
        Distance,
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
        Object,
        PE,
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
        XCoord,
        XY,
        YCoord,
        dX,
        dY,
        uJ,
        /// <summary>A pass/fail judgement, its text in the object value.</summary>
        Pass,
        /// <summary>A value that is an object (e.g. a point or a line set).</summary>
        OptimizedObject,
    }
}
