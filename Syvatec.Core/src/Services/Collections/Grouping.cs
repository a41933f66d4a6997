using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Syvatec.Core.Services.Collections
{
    /// <summary>
    /// A list group with a header key; without items it is a header on its own, e.g. "No results
    /// found".
    /// </summary>
    public class Grouping<TKey, TElement> : ObservableCollection<TElement>, IGrouping<TKey, TElement>
    {
        public Grouping(TKey key, IEnumerable<TElement> items)
            : base(items ?? Enumerable.Empty<TElement>())
        {
            Key = key;
        }

        public TKey Key { get; private set; }
    }
}
