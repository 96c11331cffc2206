/*
 * Event data describing one change to a list: the kind of change and, optionally, its position,
 * the affected item and that item's replacement. Each constructor chains to the shorter one, so
 * any field it does not take keeps its default: index 0 and default(T) for the items.
 */
using System;

namespace BaseData
{
    public class ListCollectionChangedEventArgs<T> : EventArgs
    {
        private readonly int index;
        public int Index { get { return index; } }

        private readonly T changedItem;
        public T ChangedItem { get { return changedItem; } }

        readonly ListCollectionChangeType changeType;
        public ListCollectionChangeType ChangeType { get { return changeType; } }

        readonly T replacedWith;
        public T ReplacedWith { get { return replacedWith; } }

        public ListCollectionChangedEventArgs(ListCollectionChangeType change)
            : base()
        {
            changeType = change;
        }
        public ListCollectionChangedEventArgs(ListCollectionChangeType change, int index, T item)
            : this(change)
        {
            this.index = index;
            this.changedItem = item;
        }
        public ListCollectionChangedEventArgs(ListCollectionChangeType change, int index, T item, T replacement)
            : this(change, index, item)
        {
            replacedWith = replacement;
        }
    }
}
