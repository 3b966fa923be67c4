// Stand-in for Unity's UnityEngine.MonoBehaviour: message methods in Unity's order and coroutines.
namespace UnityEngine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal bool awoken;

        internal bool live;

        internal bool started;

        private bool destroySent;

        // The message method of this name (private or public, the most derived one), or null.
        internal static MethodInfo FindMessage(Type type, string name)
        {
            Dictionary<string, MethodInfo> methods;
            if (!messageCache.TryGetValue(type, out methods))
            {
                methods = new Dictionary<string, MethodInfo>();
                messageCache[type] = methods;
            }
            MethodInfo method;
            if (!methods.TryGetValue(name, out method))
            {
                for (Type t = type; t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (candidate.Name == name && !candidate.IsGenericMethodDefinition && candidate.GetParameters().Length <= 1)
                        {
                            if (method == null || candidate.GetParameters().Length == 0)
                            {
                                method = candidate;
                            }
                        }
                    }
                }
                methods[name] = method;
            }
            return method;
        }

        internal bool HasMessage(string name)
        {
            return FindMessage(GetType(), name) != null;
        }

        // Calls a message method as Unity does: exceptions are logged and the caller goes on.
        internal void SendMessageInternal(string name, object arg = null)
        {
            MethodInfo method = FindMessage(GetType(), name);
            if (method == null)
            {
                return;
            }
            object[] args = method.GetParameters().Length == 1 ? new[] { arg } : null;
            try
            {
                object result = method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
                // Any message that returns an IEnumerator runs as a coroutine here, Awake,
                // OnEnable and OnDisable included, while Unity never runs those three as
                // coroutines.
                if (result is IEnumerator routine && gameObject.activeInHierarchy)
                {
                    StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
        }

        internal void Activate()
        {
            if (destroyed)
            {
                return;
            }
            if (!awoken)
            {
                awoken = true;
                EngineLoop.behaviours.Add(this);
                SendMessageInternal("Awake");
                if (destroyed || !gameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (enabled && !live)
            {
                live = true;
                SendMessageInternal("OnEnable");
            }
        }

        internal void Deactivate()
        {
            StopAllCoroutines();
            if (live)
            {
                live = false;
                SendMessageInternal("OnDisable");
            }
        }

        internal override void EnabledChanged()
        {
            if (!awoken || destroyed || !gameObject.activeInHierarchy)
            {
                return;
            }
            if (enabled && !live)
            {
                live = true;
                SendMessageInternal("OnEnable");
            }
            else if (!enabled && live)
            {
                live = false;
                SendMessageInternal("OnDisable");
            }
        }

        internal void SendDestroy()
        {
            if (destroySent)
            {
                return;
            }
            destroySent = true;
            StopAllCoroutines();
            if (awoken)
            {
                SendMessageInternal("OnDestroy");
            }
            EngineLoop.behaviours.Remove(this);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineLoop.coroutines.ToArray())
            {
                if (ReferenceEquals(c.owner, this))
                {
                    c.Stop();
                }
            }
        }

    }
}
