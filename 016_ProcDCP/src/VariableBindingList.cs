using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ProcDCP
{
    /* User defined list of variables */
    public class VariableBindingList : BindingList<Variable>
    {
        /* Find referenced variable in the list by /name/.  
         * Variables have unique names so first found instance is returned. */
        public Variable FindByName(String name, bool isShortName)
        {
            try
            {
                foreach (Variable v in this)
                {
                    // Short-name mode compares ShortName ignoring case. Otherwise a match is any
                    // variable whose Name ends the given name, so "Main.X" finds a variable named
                    // "X". The first match in list order wins, and exceptions such as a null name
                    // give null.
                    if (isShortName ? !String.Equals(v.ShortName, name, StringComparison.OrdinalIgnoreCase) : !name.EndsWith(v.Name, StringComparison.OrdinalIgnoreCase))
                        continue;
                    return v;
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /* Find referenced variable in the list by /address/.
         * Variables have unique addreses so first found instance is returned. */
        public Variable FindByAddress(uint address)
         {
            // The first match in list order wins. Returns null when no variable has the address.
            foreach (Variable v in this)
            {
                if (v.Address == address)
                    return v;
            }
            return null;
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            // BindingList's own per-item notifications are dropped; item property changes are
            // reported through ItemChanged instead.
            if (e.ListChangedType == ListChangedType.ItemChanged)
                return;
            base.OnListChanged(e);
        }

        /* This event will fire when any item in list is changed. */
        public event ItemChangedEventHandler ItemChanged;

        /* This method is needed for ItemChanged event. Adds a handler to be invoked when inserted item is changed. */
        protected override void InsertItem(int index, Variable item)
        {
            // Each inserted item reports its property changes as ItemChanged with its index.
            // RemoveItem detaches the handler.
            item.PropertyChanged +=new PropertyChangedEventHandler(item_PropertyChanged);
            base.InsertItem(index, item);
        }
        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Linear search.
            int itemIndex = this.Items.IndexOf((Variable)sender);
            OnItemChanged(new ItemChangedEventArgs(itemIndex));
        }

        /* Removes item handler. */
        protected override void RemoveItem(int index)
        {
            Variable v = Items[index];
            v.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
            base.RemoveItem(index);
        }
        private void OnItemChanged(ItemChangedEventArgs e)
        {
            if (ItemChanged != null)
                ItemChanged(this, e);
        }


        /* List sorting implementation */
        protected override bool SupportsSortingCore
        {
            get { return true; }
        }
        /// <summary>
        /// The property argument is ignored, and the list is always sorted naturally by ShortName.
        /// Items are refilled on the inner list, which bypasses InsertItem and RemoveItem, so
        /// handlers stay attached. One Reset notification tells bound views to refresh.
        /// </summary>
        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            
            List<Variable> items = new List<Variable>(this.Items);


            if (direction == ListSortDirection.Ascending)
            {

                items.Sort(new NaturalComparer(false));
            }
            else
            {
                items.Sort(new NaturalComparer(true));
            }
            this.Items.Clear();
            foreach (Variable v in items)
            {
                this.Items.Add(v);
            }
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }
        /// <summary>
        /// Removing the sort does not restore the earlier order.
        /// </summary>
        protected override void RemoveSortCore()
        {
        }

        private class VariableComparatorAsc:IComparer<Variable>
        {
            public int Compare(Variable x, Variable y)
            {
                return string.Compare(x.ShortName, y.ShortName, StringComparison.CurrentCultureIgnoreCase);
            }
        }
        private class VariableComparatorDesc : IComparer<Variable>
        {
            public int Compare(Variable x, Variable y)
            {
                return -string.Compare(x.ShortName, y.ShortName, StringComparison.CurrentCultureIgnoreCase);
            }
        }
    } 
}
