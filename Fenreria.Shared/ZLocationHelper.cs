using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenreria.Shared
{
    /// <summary>
    /// Compares z locations (mm) as the caustic data keeps them.
    /// </summary>
    public static class ZLocationHelper
    {
        /// <summary>
        /// True when a location in the list equals zLocation once both are rounded to the given
        /// number of decimals.
        /// </summary>
        public static bool ContainsZLocation(IReadOnlyList<double> zLocations, double zLocation, int decimals)
        {
            var rounded = Math.Round(zLocation, decimals);
            return zLocations.Any(z => Math.Round(z, decimals) == rounded);
        }
    }
}
