using System;

namespace BaseData.Misc
{
    /// <summary>
    /// Carries the item that BindingListEx removed.
    /// </summary>
    public class ItemRemovedEventArgs : EventArgs
    {
        public object RemovedItem { get; private set; }

        public ItemRemovedEventArgs(object removedItem)
        {
            RemovedItem = removedItem;
        }
    }
}
