// Stand-in for Slash.Unity.DataBind's GameObjectItemsSetter<TBehaviour>: for each item of the bound
// collection, creates a copy of Prefab under Target, gives it the item as its ContextHolder's
// context, and keeps the copies in step as items are added and removed.
using System.Collections;
using System.Collections.Generic;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;

namespace Slash.Unity.DataBind.Foundation.Setters
{
    public abstract class GameObjectItemsSetter<TBehaviour> : ComponentSingleSetter<TBehaviour, IEnumerable> where TBehaviour : Component
    {
        protected class Item
        {
            public object Context;
            public GameObject GameObject;
        }

        public GameObject Prefab;

        protected readonly List<Item> items = new List<Item>();

        private IEnumerable currentItems;

        private Collection collection;

        protected override void OnValueChanged(IEnumerable newValue)
        {
            // Enabling again hands on the same collection; its items are already in step.
            if (ReferenceEquals(newValue, this.currentItems))
            {
                return;
            }
            this.stopListening();
            this.removeAllItems();
            this.currentItems = newValue;
            if (newValue == null)
            {
                return;
            }

            var index = 0;
            foreach (var itemContext in newValue)
            {
                this.createItem(itemContext, index++);
            }

            this.collection = newValue as Collection;
            if (this.collection != null)
            {
                this.collection.ItemAdded += this.onItemAdded;
                this.collection.ItemRemoved += this.onItemRemoved;
                this.collection.Cleared += this.removeAllItems;
            }
        }

        protected override void OnDestroy()
        {
            this.stopListening();
            base.OnDestroy();
        }

        protected virtual void OnAfterItemCreated(object itemContext, GameObject itemObject)
        {
        }

        protected virtual void OnItemDestroyed(object itemContext, GameObject itemObject)
        {
            Destroy(itemObject);
        }

        private void stopListening()
        {
            if (this.collection != null)
            {
                this.collection.ItemAdded -= this.onItemAdded;
                this.collection.ItemRemoved -= this.onItemRemoved;
                this.collection.Cleared -= this.removeAllItems;
                this.collection = null;
            }
        }

        private void onItemAdded(object itemContext, int index)
        {
            this.createItem(itemContext, index);
        }

        private void onItemRemoved(object itemContext, int index)
        {
            var item = this.items[index];
            this.items.RemoveAt(index);
            this.OnItemDestroyed(item.Context, item.GameObject);
        }

        private void createItem(object itemContext, int index)
        {
            var itemObject = Instantiate(this.Prefab, this.Target.transform);
            var holder = itemObject.GetComponent<ContextHolder>();
            if (holder == null)
            {
                holder = itemObject.AddComponent<ContextHolder>();
            }
            holder.Context = itemContext;
            // An inserted item goes before the item that follows it, so the children keep the
            // collection's order.
            if (index < this.items.Count)
            {
                itemObject.transform.SetSiblingIndex(this.items[index].GameObject.transform.GetSiblingIndex());
            }
            this.items.Insert(index, new Item { Context = itemContext, GameObject = itemObject });
            this.OnAfterItemCreated(itemContext, itemObject);
        }

        private void removeAllItems()
        {
            while (this.items.Count > 0)
            {
                this.onItemRemoved(this.items[this.items.Count - 1].Context, this.items.Count - 1);
            }
        }
    }
}
