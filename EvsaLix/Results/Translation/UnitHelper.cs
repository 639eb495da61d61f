/*
 * Maps power and length units to their display symbols, and parses length units from either an
 * enum name or a symbol. Parsing reuses GetLengthUnitString, so any symbol change carries over to
 * it.
 */
using System;

namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// The symbols units are shown with.
    /// </summary>
    public static class UnitHelper
    {
        public static string GetPowerUnitString(PowerUnits units)
        {
            switch (units)
            {
                case PowerUnits.Nanowatts:
                    return "nW";
                case PowerUnits.Microwatts:
                    return "µW";
                case PowerUnits.Milliwatts:
                    return "mW";
                case PowerUnits.Watts:
                    return "W";
                case PowerUnits.Kilowatts:
                    return "kW";
                default:
                    // Reached only by a value cast from an integer that no member has.
                    throw new ArgumentOutOfRangeException(nameof(units), units, null);
            }
        }

        public static string GetLengthUnitString(LengthUnits units)
        {
            switch (units)
            {
                case LengthUnits.Micrometers:
                    return "µm";
                case LengthUnits.Millimeters:
                    return "mm";
                case LengthUnits.Centimeters:
                    return "cm";
                case LengthUnits.Meters:
                    return "m";
                case LengthUnits.Inches:
                    return "in";
                default:
                    throw new ArgumentOutOfRangeException(nameof(units), units, null);
            }
        }

        /// <summary>
        /// The units whose name or text (<see cref="GetLengthUnitString"/>) the text is, ignoring
        /// spaces around it.
        /// </summary>
        public static LengthUnits GetLengthUnitFromString(string units)
        {
            // The check is case-sensitive, so " Inches " matches but "inches" does not. Numeric
            // text also parses, so "1" gives Millimeters, while IsDefined rejects "9". A null text
            // fails here.
            if (Enum.TryParse(units?.Trim(), out LengthUnits named) && Enum.IsDefined(typeof(LengthUnits), named))
            {
                return named;
            }

            // Falls back to the symbols, so "mm" gives Millimeters. The comparison is
            // case-sensitive, so "MM" does not match.
            foreach (LengthUnits value in Enum.GetValues(typeof(LengthUnits)))
            {
                if (GetLengthUnitString(value) == units?.Trim())
                {
                    return value;
                }
            }

            // Null, empty or unknown text, such as "mm2", ends here.
            throw new ArgumentOutOfRangeException(nameof(units), units, null);
        }
    }
}
