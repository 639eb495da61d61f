namespace Fenreria.TreePattern.Interfaces
{
    /// <summary>
    /// Typed lookups on anything that hands out interfaces by key.
    /// </summary>
    public static class SupportGetInterfaceXExtensions
    {
        /// <summary>
        /// Returns the interface under the key as T: null for an unknown key, and an
        /// InvalidCastException when it is of another type.
        /// </summary>
        public static T GetInterface<T>(this ISupportGetInterfaceX trunk, string interfaceX)
        {
            return (T)trunk.GetInterfaceX(interfaceX);
        }

        /// <summary>
        /// False, with default(T), when the key is unknown or its interface is not a T.
        /// </summary>
        public static bool TryGetInterface<T>(this ISupportGetInterfaceX trunk, string interfaceX, out T value)
        {
            if (trunk.GetInterfaceX(interfaceX) is T found)
            {
                value = found;
                return true;
            }

            value = default(T);
            return false;
        }
    }
}
