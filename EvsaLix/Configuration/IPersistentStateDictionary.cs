namespace EvsaLix.Configuration
{
    /// <summary>
    /// Named state values; a value may itself be a state dictionary, so states nest.
    /// </summary>
    public interface IPersistentStateDictionary
    {
        void Add(string key, object value);

        object this[string key] { get; }

        /// <summary>
        /// Reads a value of type T. A missing key or a value of another type gives false and
        /// default(T).
        /// </summary>
        bool TryGetValue<T>(string key, out T value);
    }
}
