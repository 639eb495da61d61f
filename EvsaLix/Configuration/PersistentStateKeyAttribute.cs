using System;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// The key a persistent's state is saved under (by default its type name).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PersistentStateKeyAttribute : Attribute
    {
        public PersistentStateKeyAttribute(string key) => Key = key;

        public string Key { get; }
    }
}
