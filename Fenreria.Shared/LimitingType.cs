namespace Fenreria.Shared
{
    /// <summary>
    /// How a limiting format limits: Retro and Clip by an area, Angular and FiftyFive by two
    /// perpendicular scan lines through the centre.
    /// </summary>
    public enum LimitingType
    {
        Retro,
        Clip,
        Angular,
        FiftyFive,
    }
}
