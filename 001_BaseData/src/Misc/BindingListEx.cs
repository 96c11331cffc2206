using System;
using System.Linq;
using System.ComponentModel;

namespace BaseData.Misc
{
    /// <summary>
    /// BindingList that also raises ItemRemoved with the removed item, which ListChanged alone does
    /// not carry after removal.
    /// </summary>
    public class BindingListEx<T> : BindingList<T>
    {
        /// <summary>
        /// Initialises a new instance.
        /// </summary>
        public BindingListEx()
        {
        }
        /// <summary>
        /// Raises the <see cref="ItemRemoved"/> event.
        /// </summary>
        /// <param name="e">A <see cref="ItemRemovedEventArgs"/> containing the event data.</param>
        protected void OnItemRemoved(ItemRemovedEventArgs e)
        {
            // ignore call if there are no listeners
            if (this.ItemRemoved == null)
                return;
            // invoke event subscribers
            this.ItemRemoved(this, e);
        }
        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        /// <param name="index">The index of the element to remove.</param>
        protected override void RemoveItem(int index)
        {
            // get item by index
            var itemToRemove = this[index];
            // remove item from list
            base.RemoveItem(index);
            // notify of item removal
            this.OnItemRemoved(new ItemRemovedEventArgs(itemToRemove));
        }
        /// <summary>
        /// Item removed event declaration.
        /// </summary>
        public event EventHandler<ItemRemovedEventArgs> ItemRemoved;
    }
}
