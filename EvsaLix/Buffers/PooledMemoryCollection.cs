/*
 * Groups the pooled memory handles of one item in an array: borrowing builds a new collection of
 * freshly borrowed handles, so each collection owns its own handles and disposing it releases only
 * those.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvsaLix.Buffers
{
    /// <summary>
    /// The pooled memories of one data item. Borrowing borrows every memory; disposing disposes
    /// this collection's handles only.
    /// </summary>
    public sealed class PooledMemoryCollection<T> : IReadOnlyList<IPooledMemory<T>>, IDisposable
    {
        private readonly IPooledMemory<T>[] _memories;

        public PooledMemoryCollection(params IPooledMemory<T>[] memories)
        {
            _memories = memories ?? throw new ArgumentNullException(nameof(memories));
        }

        public int Count => _memories.Length;

        public IPooledMemory<T> this[int index] => _memories[index];

        /// <summary>
        /// For PooledMemory, each Borrow adds a handle to the shared lease, so the arrays stay
        /// rented until this new collection is disposed as well.
        /// </summary>
        public PooledMemoryCollection<T> Borrow() => new PooledMemoryCollection<T>(_memories.Select(m => m.Borrow()).ToArray());

        public void Dispose() => _memories.ForEach(m => m.Dispose());

        public IEnumerator<IPooledMemory<T>> GetEnumerator() => ((IEnumerable<IPooledMemory<T>>)_memories).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
