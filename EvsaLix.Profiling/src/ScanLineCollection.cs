/*
 * Bundles a fixed list of scan lines with the processed data they belong to, and exposes them as a
 * read-only indexed list plus that data's metadata. Dispose releases the processed data first and
 * then each line in list order. Borrow builds a new collection from Borrow on the data and on
 * every line, so each collection is disposed on its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvsaLix.Profiling
{
    public sealed class ScanLineCollection : IScanLineCollection
    {
        private readonly IList<IScanLine> _profiles;
        private readonly IProcessedData _processedData;

        public ScanLineCollection(IProcessedData processedData, params IScanLine[] profiles)
        {
            // The items go into a new list, so later changes to the caller's array don't reach
            // this collection.
            _profiles = new List<IScanLine>(profiles);
            _processedData = processedData ?? throw new ArgumentNullException(nameof(processedData));
        }

        public ScanLineCollection(IProcessedData processedData, IEnumerable<IScanLine> profiles)
        {
            _profiles = new List<IScanLine>(profiles);
            _processedData = processedData ?? throw new ArgumentNullException(nameof(processedData));
        }

        public void Dispose()
        {
            _processedData.Dispose();
            _profiles.ForEach(p => p.Dispose());
        }

        public IEnumerator<IScanLine> GetEnumerator() => _profiles.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _profiles.GetEnumerator();

        #region Implementation of IReadOnlyCollection<out IScanLine>

        public int Count => _profiles.Count;

        #endregion

        #region Implementation of IReadOnlyList<out IScanLine>

        public IScanLine this[int index] => _profiles[index];

        #endregion

        #region Implementation of IScanLineCollection

        public IMetadataProvider Metadata => _processedData.Metadata;

        public IScanLineCollection Borrow()
        {
            // Select is lazy, but the constructor turns it into a list at once, so every line is
            // borrowed here, in order.
            return new ScanLineCollection(_processedData.Borrow(), _profiles.Select(p => p.Borrow()));
        }

        #endregion
    }
}
