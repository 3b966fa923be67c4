/*
 * Keeps a fixed set of text objects, created from Prefab on first use, and hands them out and
 * takes them back. Every public entry point builds the pool lazily, so calls before Awake still
 * work. Once all NumInstances objects are out, PopInstance returns null rather than creating more.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnovia
{
	public class TextPool : MonoBehaviour
	{
		public GameObject Prefab;
		public int NumInstances = 20;

		private List<GameObject> instances;

		private List<GameObject> unusedInstances;

		private Vector3 OFFSCREEN = new Vector3(10000f, 10000f, 10000f);

		private void Awake()
		{
			if (instances == null || unusedInstances == null)
			{
				init();
			}
		}

		private void init()
		{
			instances = new List<GameObject>(NumInstances);
			unusedInstances = new List<GameObject>(NumInstances);
			for (int i = 0; i < NumInstances; i++)
			{
				var n = Instantiate(Prefab, this.transform.position, Quaternion.identity);
				n.SetActive(true);
				n.transform.SetParent(base.transform);
				instances.Add(n);
				PushInstance(n);
			}
		}

		public void PushInstance(GameObject o)
		{
			if (instances == null || unusedInstances == null)
			{
				init();
			}
			// Returned objects are parked off screen and reparented here, but they are not
			// deactivated.
			o.transform.position = OFFSCREEN;
			o.transform.SetParent(base.transform);
			unusedInstances.Add(o);
		}

		public GameObject PopInstance()
		{
			if (instances == null || unusedInstances == null)
			{
				init();
			}
			if (unusedInstances.Count > 0)
			{
				var instance = unusedInstances[0];
				unusedInstances.RemoveAt(0);
				return instance;
			}
			return null;
		}

		public int GetActiveInstancesCount()
		{
			// Counts every object created, whether handed out or idle.
			return instances.Count;
		}
	}
}
