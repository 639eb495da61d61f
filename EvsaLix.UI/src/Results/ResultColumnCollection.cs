/*
 * An observable list of result columns that can start empty or be filled from an existing
 * sequence.
 */
using System.Collections.Generic;
using DynamicData.Binding;

#nullable enable

namespace EvsaLix.UI.Results
{
    public class ResultColumnCollection : ObservableCollectionExtended<ResultColumn>
    {
        public ResultColumnCollection() { }
        public ResultColumnCollection(IEnumerable<ResultColumn>? initialContents) : base(initialContents) { }
    }
}
