/*
 * List-backed stack whose top is index 0; Push drops the oldest item from the end once Count
 * exceeds MaximumCapacity, e.g. capacity 3 after pushing a, b, c, d holds d, c, b. Inherited List
 * methods such as Add bypass the cap.
 */
using System.Collections.Generic;

namespace PelleRa.GraphicEditor.Classes
{
    public class LimitedStack<T> : List<T>
    {
        public LimitedStack(int maximumCapacity)
        {
            this.MaximumCapacity = maximumCapacity;
        }

        public int MaximumCapacity { get; private set; }

        public void Push(T item)
        {
            this.Insert(0, item);
            if (this.Count > this.MaximumCapacity)
            {
                this.RemoveAt(this.Count - 1);
            }
        }

        /// <summary>
        /// On an empty stack returns default(T), null for reference types, instead of throwing.
        /// </summary>
        public T Pop()
        {
            if (this.Count > 0)
            {
                T item = this[0];
                this.RemoveAt(0);
                return item;
            }
            else
                return default(T);           
        }
    }
}
