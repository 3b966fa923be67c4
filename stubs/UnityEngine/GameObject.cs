// Stand-in for Unity's UnityEngine.GameObject: holds components and a transform, active state through its parents.
namespace UnityEngine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public sealed class GameObject : Object
    {
        // Scene objects in creation order (assets such as loaded prefabs are not listed).
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();

        internal bool isAsset;

        private bool activeSelfFlag = true;

        private Transform transformComponent;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            transformComponent = new Transform();
            transformComponent.gameObject = this;
            this.components.Add(transformComponent);
            if (!asset)
            {
                all.Add(this);
            }
        }

        public Transform transform
        {
            get { return transformComponent; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return activeSelfFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfFlag || isAsset)
                {
                    return false;
                }
                Transform parent = transformComponent.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfFlag)
            {
                return;
            }
            bool before = activeInHierarchy;
            activeSelfFlag = value;
            if (activeInHierarchy != before)
            {
                HierarchyActiveChanged(!before);
            }
        }

        // Sends Awake/OnEnable (becoming active) or OnDisable (becoming inactive) down the hierarchy.
        internal void HierarchyActiveChanged(bool nowActive)
        {
            if (nowActive)
            {
                AwakeHierarchy();
                return;
            }
            foreach (Component c in components.ToArray())
            {
                (c as MonoBehaviour)?.Deactivate();
            }
            foreach (Transform child in transformComponent.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.HierarchyActiveChanged(false);
                }
            }
        }

        internal void AwakeHierarchy()
        {
            if (!activeInHierarchy)
            {
                return;
            }
            foreach (Component c in components.ToArray())
            {
                if (!activeInHierarchy)
                {
                    return;
                }
                (c as MonoBehaviour)?.Activate();
            }
            foreach (Transform child in transformComponent.children.ToArray())
            {
                child.gameObject.AwakeHierarchy();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            if (componentType.IsInstanceOfType(transformComponent))
            {
                return transformComponent;
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            if (component is RectTransform rect && !(transformComponent is RectTransform))
            {
                rect.TakeOver(transformComponent);
                components[components.IndexOf(transformComponent)] = rect;
                transformComponent = rect;
                return rect;
            }
            components.Add(component);
            if (activeInHierarchy)
            {
                (component as MonoBehaviour)?.Activate();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            found.AddRange(GetComponents<T>());
            foreach (Transform child in transformComponent.children)
            {
                child.gameObject.CollectInChildren(found, includeInactive);
            }
        }

        /// <summary>
        /// Checks every object up the parent chain, active or not, while Unity's
        /// GetComponentInParent&lt;T&gt;() returns components only from active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transformComponent; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Components on inactive parents are included too, while Unity's
        /// GetComponentsInParent&lt;T&gt;() without includeInactive leaves them out.
        /// </summary>
        public T[] GetComponentsInParent<T>()
        {
            List<T> found = new List<T>();
            for (Transform t = transformComponent; t != null; t = t.parent)
            {
                found.AddRange(t.gameObject.GetComponents<T>());
            }
            return found.ToArray();
        }

        /// <summary>
        /// Compares the whole name, so a name containing '/' matches only an object named exactly
        /// that, while Unity's Find treats such a name as a path down the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in all)
            {
                if (go.activeInHierarchy && go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        // Copies this object, its components (field by field) and its children; references into the
        // copied hierarchy are pointed at the copies, as Unity does.
        internal GameObject CloneHierarchy()
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
            GameObject clone = CloneInto(map);
            foreach (Object copy in map.Values)
            {
                if (copy is Component && !(copy is Transform))
                {
                    RemapFields(copy, map);
                }
            }
            return clone;
        }

        private GameObject CloneInto(Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(name, false);
            map[this] = clone;
            clone.activeSelfFlag = activeSelfFlag;
            foreach (Component c in components)
            {
                if (c.destroyed)
                {
                    continue;
                }
                Component copy;
                if (c is Transform)
                {
                    if (c is RectTransform && !(clone.transformComponent is RectTransform))
                    {
                        clone.AddComponent(typeof(RectTransform));
                    }
                    clone.transformComponent.CopyLocalFrom((Transform)c);
                    copy = clone.transformComponent;
                }
                else
                {
                    copy = c.CloneComponent();
                    copy.gameObject = clone;
                    clone.components.Add(copy);
                }
                map[c] = copy;
            }
            foreach (Transform child in transformComponent.children)
            {
                GameObject childClone = child.gameObject.CloneInto(map);
                childClone.transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        private static void RemapFields(Object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo field in Component.CopiedFields(target.GetType()))
            {
                object value = field.GetValue(target);
                Object mapped;
                if (value is Object o)
                {
                    if (map.TryGetValue(o, out mapped))
                    {
                        field.SetValue(target, mapped);
                    }
                }
                else if (value is IList list && !field.IsInitOnly && (value is Array || field.FieldType.IsGenericType))
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i] is Object item && map.TryGetValue(item, out mapped))
                        {
                            list[i] = mapped;
                        }
                    }
                }
            }
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            if (activeInHierarchy)
            {
                HierarchyActiveChanged(false);
            }
            SendDestroy();
            transformComponent.DetachFromParent();
            MarkDestroyed();
        }

        private void SendDestroy()
        {
            foreach (Component c in components.ToArray())
            {
                (c as MonoBehaviour)?.SendDestroy();
            }
            foreach (Transform child in transformComponent.children.ToArray())
            {
                child.gameObject.SendDestroy();
            }
        }

        private void MarkDestroyed()
        {
            destroyed = true;
            all.Remove(this);
            foreach (Component c in components)
            {
                c.destroyed = true;
            }
            foreach (Transform child in transformComponent.children.ToArray())
            {
                child.gameObject.MarkDestroyed();
            }
        }

        private sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public bool Equals(Object x, Object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(Object obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
