// Stand-in for DOTween's DG.Tweening.DOTween: makes sequences and steps every live top-level tween by
// Time.deltaTime from the Update of a hidden behaviour on a DontDestroyOnLoad object, created with the first tween.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		private static readonly List<Tween> tweens = new List<Tween>();
		private static DOTweenComponent component;

		public static Sequence Sequence()
		{
			var sequence = new Sequence();
			Add(sequence);
			return sequence;
		}

		internal static void Add(Tween tween)
		{
			if (component == null)
			{
				// first tween, or the engine was reset and took the old driver with it
				tweens.Clear();
				var driver = new GameObject("[DOTween]");
				Object.DontDestroyOnLoad(driver);
				component = driver.AddComponent<DOTweenComponent>();
			}
			tweens.Add(tween);
		}

		internal static void RemoveFromTopLevel(Tween tween)
		{
			tweens.Remove(tween);
		}

		internal static void Update(float deltaTime)
		{
			Tween[] live = tweens.ToArray();
			foreach (Tween tween in live)
			{
				if (!tween.active || tween.nested)
				{
					continue;
				}
				if (tween.TargetDestroyed)
				{
					tween.MarkKilled();
					continue;
				}
				if (tween.Step(deltaTime))
				{
					tween.MarkKilled();
				}
			}
			tweens.RemoveAll(t => !t.active || t.nested);
		}
	}

	internal class DOTweenComponent : MonoBehaviour
	{
		public void Update()
		{
			DOTween.Update(Time.deltaTime);
		}
	}
}
