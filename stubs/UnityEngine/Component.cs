// Stand-in for Unity's UnityEngine.Component and Behaviour: a part of a GameObject.
namespace UnityEngine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject != null ? gameObject.name : base.name; }
            set
            {
                if (gameObject != null)
                {
                    gameObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        // A new component of the same type (its own field initialisers run) with the values of this one's
        // fields copied, as Instantiate copies serialized fields: lists and arrays get their own copy, events
        // and delegates keep the new instance's (listeners added at run time are not copied), readonly fields
        // and fields the initialisers filled with their own object keep theirs.
        internal virtual Component CloneComponent()
        {
            // Unlike Unity's Instantiate, which copies only serialized fields, every instance
            // field is copied here, including private fields without SerializeField.
            Component copy = (Component)Activator.CreateInstance(GetType(), true);
            foreach (FieldInfo field in CopiedFields(GetType()))
            {
                object value = field.GetValue(this);
                if (field.IsInitOnly || typeof(Delegate).IsAssignableFrom(field.FieldType) || value is UnityEngine.Events.UnityEventBase)
                {
                    continue;
                }
                if (value is Array array)
                {
                    field.SetValue(copy, array.Clone());
                }
                else if (value is IList list && field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    IList listCopy = (IList)Activator.CreateInstance(field.FieldType);
                    foreach (object item in list)
                    {
                        listCopy.Add(item);
                    }
                    field.SetValue(copy, listCopy);
                }
                else if (value == null || value is string || value is Object || field.FieldType.IsValueType || field.GetValue(copy) == null)
                {
                    field.SetValue(copy, value);
                }
            }
            if (this is Behaviour behaviour)
            {
                ((Behaviour)copy).enabledFlag = behaviour.enabledFlag;
            }
            return copy;
        }

        // The instance fields of the component's own classes (not the engine's bookkeeping in Component, Behaviour, MonoBehaviour).
        internal static IEnumerable<FieldInfo> CopiedFields(Type type)
        {
            for (Type t = type; t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return field;
                }
            }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            if (this is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + gameObject.name + "'.");
                return;
            }
            (this as MonoBehaviour)?.Deactivate();
            (this as MonoBehaviour)?.SendDestroy();
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                EnabledChanged();
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledFlag && gameObject != null && gameObject.activeInHierarchy; }
        }

        internal virtual void EnabledChanged()
        {
        }
    }
}
