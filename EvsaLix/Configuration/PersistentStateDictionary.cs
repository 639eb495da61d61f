using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// A string-keyed dictionary of state values. It is serializable so a state can cross a
    /// remoting boundary or be written to a file. Two states are equal when they hold the same
    /// keys with equal values, nested dictionaries and sequences compared by content (a setup read
    /// from a file against the current one).
    /// </summary>
    [Serializable]
    public class PersistentStateDictionary : Dictionary<string, object>, IPersistentStateDictionary
    {
        public PersistentStateDictionary()
        {
        }

        protected PersistentStateDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The value under the key, null when there is none.
        /// </summary>
        public new object this[string key]
        {
            get => base.TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }

        /// <inheritdoc />
        public bool TryGetValue<T>(string key, out T value)
        {
            if (key != null && base.TryGetValue(key, out object stored) && stored is T typed)
            {
                value = typed;
                return true;
            }

            value = default(T);
            return false;
        }

        public override bool Equals(object obj)
        {
            return obj is IDictionary other && ValuesEqual(this, other);
        }

        /// <summary>
        /// From the keys only, so that states equal by content hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = Count;
            foreach (var key in Keys)
            {
                hash ^= key.GetHashCode();
            }

            return hash;
        }

        private static bool ValuesEqual(object first, object second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }

            if (first == null || second == null)
            {
                return false;
            }

            if (first is IDictionary firstMap && second is IDictionary secondMap)
            {
                if (firstMap.Count != secondMap.Count)
                {
                    return false;
                }

                foreach (DictionaryEntry entry in firstMap)
                {
                    if (!secondMap.Contains(entry.Key) || !ValuesEqual(entry.Value, secondMap[entry.Key]))
                    {
                        return false;
                    }
                }

                return true;
            }

            if (!(first is string) && first is IEnumerable firstItems && !(second is string) && second is IEnumerable secondItems)
            {
                var firstEnumerator = firstItems.GetEnumerator();
                var secondEnumerator = secondItems.GetEnumerator();
                while (true)
                {
                    var firstHasNext = firstEnumerator.MoveNext();
                    if (firstHasNext != secondEnumerator.MoveNext())
                    {
                        return false;
                    }

                    if (!firstHasNext)
                    {
                        return true;
                    }

                    if (!ValuesEqual(firstEnumerator.Current, secondEnumerator.Current))
                    {
                        return false;
                    }
                }
            }

            return first.Equals(second);
        }
    }
}
