/*
 * At start, instantiates a prefab under this object and gives this object the data context of
 * SceneContextHolder. It then moves children out of the new instance into scene parents.
 */
using UnityEngine;

namespace Melnovia
{
	[ExecuteInEditMode]
	public class UIScenePlaceholder : MonoBehaviour
	{
		public Slash.Unity.DataBind.Core.Presentation.ContextHolder SceneContextHolder;
		public GameObject prefab;
		public RectTransform[] Parents;

		public void Start()
		{
			loadPrefab();
		}

		void loadPrefab()
		{
			var inst = GameObject.Instantiate(prefab);
			inst.transform.SetParent(transform);

			var ctxHolder = GetComponent<Slash.Unity.DataBind.Core.Presentation.ContextHolder>();
			if (ctxHolder == null)
				ctxHolder = gameObject.AddComponent<Slash.Unity.DataBind.Core.Presentation.ContextHolder>();
			ctxHolder.Context = SceneContextHolder.Context;

			var rt = inst.transform as RectTransform;
			if (rt != null)
			{
				rt.offsetMin = Vector2.zero;
				rt.offsetMax = Vector2.zero;
				rt.localScale = Vector3.one;
			}
			for (var i = 0; i < Parents.Length; i++)
			{
				var p = Parents[i];
				// Looks up a child of the instance by the name of the scene parent.
				var t = inst.transform.Find(p.name);
				if (t != null)
				{
					// Iterates backwards because reparenting removes children from t and shifts
					// the remaining indices.
					for (var j = t.childCount - 1; j >= 0; j--)
					{
						var c = t.GetChild(j);
						c.SetParent(p, true);
					}
				}
			}
		}
	}
}
