// Stand-in for Slash.Unity.DataBind's DataBinding: one bound value of a setter or provider. In
// Context mode it follows Path from the context of the nearest ContextHolder among the GameObject's
// parents, listens to the Property<T> field behind each step and to list changes, and raises
// ValueChanged when the value at the end of the path changes.
using System;
using System.Collections.Generic;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Utils;
using UnityEngine;

namespace Slash.Unity.DataBind.Core.Presentation
{
    [Serializable]
    public class DataBinding
    {
        public DataBindingType Type = DataBindingType.Constant;

        public string Constant;

        public DataProvider Provider;

        private string path;

        private GameObject gameObject;

        private bool active;

        private ContextHolder holder;

        private DataProvider listenedProvider;

        private readonly List<Action> pathListeners = new List<Action>();

        public event Action<object> ValueChanged;

        public object Value { get; private set; }

        /// <summary>
        /// Setting a path binds to the context: e.g. <c>setter.Data.Path = "RocketHUD.Level"</c>. A
        /// binding already in use follows the new path at once.
        /// </summary>
        public string Path
        {
            get { return this.path; }
            set
            {
                this.path = value;
                this.Type = DataBindingType.Context;
                if (this.active)
                {
                    this.Init(this.gameObject);
                }
            }
        }

        public void Init(GameObject gameObject)
        {
            this.Deinit();
            this.gameObject = gameObject;
            this.active = true;

            switch (this.Type)
            {
                case DataBindingType.Constant:
                    this.update(this.Constant);
                    break;
                case DataBindingType.Provider:
                    this.listenedProvider = this.Provider;
                    if (this.listenedProvider != null)
                    {
                        this.listenedProvider.ValueChanged += this.update;
                    }
                    this.update(this.listenedProvider != null ? this.listenedProvider.Value : null);
                    break;
                case DataBindingType.Context:
                    this.holder = gameObject != null ? gameObject.GetComponentInParent<ContextHolder>() : null;
                    if (this.holder != null)
                    {
                        this.holder.ContextChanged += this.onContextChanged;
                    }
                    this.resolve();
                    break;
            }
        }

        public void Deinit()
        {
            this.active = false;
            if (this.holder != null)
            {
                this.holder.ContextChanged -= this.onContextChanged;
                this.holder = null;
            }
            if (this.listenedProvider != null)
            {
                this.listenedProvider.ValueChanged -= this.update;
                this.listenedProvider = null;
            }
            this.clearPathListeners();
        }

        private void onContextChanged(object newContext)
        {
            this.resolve();
        }

        private void resolve()
        {
            this.clearPathListeners();
            object current = this.holder != null ? this.holder.Context : null;
            foreach (var segment in ContextPath.Split(this.path))
            {
                if (current == null)
                {
                    break;
                }
                this.listen(current, segment);
                current = ContextPath.GetMember(current, segment);
            }
            this.update(current);
        }

        private void listen(object obj, string segment)
        {
            int index;
            var collection = obj as Collection;
            if (collection != null && int.TryParse(segment, out index))
            {
                Action<object, int> onItem = (item, i) => this.resolve();
                Action onCleared = this.resolve;
                collection.ItemAdded += onItem;
                collection.ItemRemoved += onItem;
                collection.Cleared += onCleared;
                this.pathListeners.Add(() =>
                {
                    collection.ItemAdded -= onItem;
                    collection.ItemRemoved -= onItem;
                    collection.Cleared -= onCleared;
                });
                return;
            }

            var property = ContextPath.GetProperty(obj, segment);
            if (property != null)
            {
                Action onChanged = this.resolve;
                property.ValueChanged += onChanged;
                this.pathListeners.Add(() => property.ValueChanged -= onChanged);
            }
        }

        private void clearPathListeners()
        {
            foreach (var remove in this.pathListeners)
            {
                remove();
            }
            this.pathListeners.Clear();
        }

        private void update(object newValue)
        {
            if (Equals(this.Value, newValue))
            {
                return;
            }
            this.Value = newValue;
            var handler = this.ValueChanged;
            if (handler != null)
            {
                handler(newValue);
            }
        }
    }
}
