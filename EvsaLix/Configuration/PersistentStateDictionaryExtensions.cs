namespace EvsaLix.Configuration
{
    public static class PersistentStateDictionaryExtensions
    {
        /// <summary>
        /// Gets the value under the key if there is one of type <typeparamref name="T"/>.
        /// </summary>
        public static bool TryGetValue<T>(this IPersistentStateDictionary state, string key, out T value)
        {
            if (state.TryGetValue(key, out object stored) && stored is T typed)
            {
                value = typed;
                return true;
            }

            value = default;
            return false;
        }
    }
}
