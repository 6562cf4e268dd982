using System;

namespace ProcDCP
{
    /* The event fires when any of the items in list are changed,
     * and it will provide the index of the changed item. */
    public delegate void ItemChangedEventHandler(object sender, ItemChangedEventArgs e);

    /* Event argument for PropertyChanged event in list. */
    public class ItemChangedEventArgs : EventArgs
    {
        private int index;
        /// <summary>
        /// The index comes from List.IndexOf. It is the first position of the item, or -1 if the
        /// item is not in the list.
        /// </summary>
        public ItemChangedEventArgs(int index)
        {
            this.index = index;
        }

        /* Provides index of the item in list that has changed. */
        public int Index
        {
            get { return index; }
        }
    }
}
