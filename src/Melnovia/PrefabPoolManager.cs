/*
 * Recycles prefab instances so they can be reused instead of instantiated each time. Callers use
 * the static PopInstance and PushInstance, which forward to the one registered instance, and pools
 * are kept per prefab, keyed by the prefab object itself. A popped object gets the prefab's
 * rotation, scale and local position and has its IActivatableInstance switched on. A pushed one is
 * switched off, reparented under this manager and parked far off screen. With DontPoolButtons set,
 * prefabs containing a Button bypass the pool: they are created fresh and destroyed on return.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Melnovia
{
    public class PrefabPoolManager : MonoBehaviour
    {
        public static PrefabPoolManager Instance;

        public bool DontPoolButtons;

        /// <summary>
        /// Parking spot for idle instances, far outside any normal view.
        /// </summary>
        private Vector3 OFFSCREEN = new Vector3(10000f, 10000f, 0f);

        private Dictionary<GameObject, List<GameObject>> instancesLookup = new Dictionary<GameObject, List<GameObject>>();
        /// <summary>
        /// Idle instances per prefab, while instancesLookup holds each instance the pool has
        /// created for that prefab.
        /// </summary>
        private Dictionary<GameObject, List<GameObject>> unusedInstancesLookup = new Dictionary<GameObject, List<GameObject>>();

        private void Awake()
        {
            PrefabPoolManager.Instance = this;
        }

        public static void PushInstance(GameObject prefab, GameObject instance)
        {
            PrefabPoolManager.Instance.pushInstance(prefab, instance);
        }

        public static GameObject PopInstance(GameObject prefab)
        {
            return PrefabPoolManager.Instance.popInstance(prefab);
        }

        private void destroyInstance(GameObject prefab, GameObject instance)
        {
            Destroy(instance);
        }

        private void pushInstance(GameObject prefab, GameObject instance)
        {
            // The test is made on the prefab, not the instance, so it matches the decision
            // popInstance made for the same prefab.
            if (DontPoolButtons && prefab.GetComponentInChildren<Button>() != null)
            {
                destroyInstance(prefab, instance);
                return;
            }
            // The prefab must already have a pool, made by an earlier popInstance, or this lookup
            // throws KeyNotFoundException.
            var unusedInstances = this.unusedInstancesLookup[prefab];
            var activatableInstance = instance.GetComponentInChildren<IActivatableInstance>();
            if (activatableInstance != null)
            {
                activatableInstance.SetActive(false);
            }
            instance.transform.SetParent(base.transform);
            instance.transform.position = this.OFFSCREEN;
            unusedInstances.Add(instance);
        }

        private GameObject createInstance(GameObject prefab)
        {
            // Used only for the Button bypass, so these objects never enter the lookups.
            var instance = Instantiate(prefab, OFFSCREEN, Quaternion.identity);
            instance.transform.rotation = prefab.transform.rotation;
            instance.transform.localScale = prefab.transform.localScale;
            instance.transform.localPosition = prefab.transform.localPosition;
            instance.SetActive(true);
            var activatableInstance = instance.GetComponentInChildren<IActivatableInstance>();
            if (activatableInstance != null)
            {
                activatableInstance.SetActive(true);
            }
            return instance;
        }

        private GameObject popInstance(GameObject prefab)
        {
            if (DontPoolButtons && prefab.GetComponentInChildren<Button>() != null)
            {
                return createInstance(prefab);
            }

            List<GameObject> unusedInstances;
            List<GameObject> instances;

            if (unusedInstancesLookup.ContainsKey(prefab))
            {
                unusedInstances = unusedInstancesLookup[prefab];
                instances = instancesLookup[prefab];
            }
            else
            {
                unusedInstances = new List<GameObject>();
                unusedInstancesLookup[prefab] = unusedInstances;
                instances = new List<GameObject>();
                instancesLookup[prefab] = instances;
            }

            // An empty pool grows by one: the new object is added to both lists and then taken
            // straight back out below.
            if (unusedInstances.Count <= 0)
            {
                var instance = Instantiate(prefab, this.OFFSCREEN, Quaternion.identity);
                instances.Add(instance);
                unusedInstances.Add(instance);
                instance.SetActive(true);
            }
            var result = unusedInstances[0];
            unusedInstances.RemoveAt(0);
            // Rotation, scale and local position are reset on every pop because pushInstance moved
            // and reparented the object.
            result.transform.rotation = prefab.transform.rotation;
            result.transform.localScale = prefab.transform.localScale;
            result.transform.localPosition = prefab.transform.localPosition;
            var activatableInstance = result.GetComponentInChildren<IActivatableInstance>();
            if (activatableInstance != null)
            {
                activatableInstance.SetActive(true);
            }
            return result.gameObject;
        }
    }
}
