// Stand-in for Slash.Unity.DataBind's Collection and Collection<T>: a list of items for lists in the
// view; it tells its listeners (bindings, items setters) about every item added or removed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Slash.Unity.DataBind.Core.Data
{
    /// <summary>
    /// Untyped face of a collection, so bindings and items setters can listen to any Collection&lt;T&gt;.
    /// </summary>
    public abstract class Collection
    {
        public event Action<object, int> ItemAdded;
        public event Action<object, int> ItemRemoved;
        public event Action Cleared;

        protected void OnItemAdded(object item, int index)
        {
            var handler = this.ItemAdded;
            if (handler != null)
            {
                handler(item, index);
            }
        }

        protected void OnItemRemoved(object item, int index)
        {
            var handler = this.ItemRemoved;
            if (handler != null)
            {
                handler(item, index);
            }
        }

        protected void OnCleared()
        {
            var handler = this.Cleared;
            if (handler != null)
            {
                handler();
            }
        }
    }

    public class Collection<T> : Collection, IList<T>, IList
    {
        private readonly List<T> items;

        public Collection()
        {
            this.items = new List<T>();
        }

        public Collection(IEnumerable<T> items)
        {
            this.items = new List<T>(items);
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public T this[int index]
        {
            get { return this.items[index]; }
            set
            {
                var old = this.items[index];
                this.items[index] = value;
                this.OnItemRemoved(old, index);
                this.OnItemAdded(value, index);
            }
        }

        public void Add(T item)
        {
            this.items.Add(item);
            this.OnItemAdded(item, this.items.Count - 1);
        }

        public void Insert(int index, T item)
        {
            this.items.Insert(index, item);
            this.OnItemAdded(item, index);
        }

        public bool Remove(T item)
        {
            var index = this.items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            this.RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            var item = this.items[index];
            this.items.RemoveAt(index);
            this.OnItemRemoved(item, index);
        }

        public void Clear()
        {
            this.items.Clear();
            this.OnCleared();
        }

        public int IndexOf(T item)
        {
            return this.items.IndexOf(item);
        }

        public bool Contains(T item)
        {
            return this.items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this.items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        // Untyped list access, used by bindings that walk paths such as "Items.0.Name".
        object IList.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (T)value; }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        int IList.Add(object value)
        {
            this.Add((T)value);
            return this.items.Count - 1;
        }

        bool IList.Contains(object value)
        {
            return value is T && this.Contains((T)value);
        }

        int IList.IndexOf(object value)
        {
            return value is T ? this.IndexOf((T)value) : -1;
        }

        void IList.Insert(int index, object value)
        {
            this.Insert(index, (T)value);
        }

        void IList.Remove(object value)
        {
            if (value is T)
            {
                this.Remove((T)value);
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)this.items).CopyTo(array, index);
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return ((ICollection)this.items).SyncRoot; }
        }
    }
}
