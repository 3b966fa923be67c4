// Stand-in for DOTween's shortcut extensions (DOScale, DOMove, DOMoveY, DOLocalMoveY, DOAnchorPos, DOFade, DOColor):
// each makes a tweener of its target's value, started as a live top-level tween.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		/// <summary>
		/// The target is used only to tell when it has been destroyed. DOTween's own shortcuts also
		/// set it as the tween's target, so the tween can be found and killed through that object.
		/// </summary>
		private static Tweener To<T>(UnityEngine.Object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
		{
			var tweener = new TweenerCore<T>(target, getter, setter, endValue, duration, lerp);
			DOTween.Add(tweener);
			return tweener;
		}

		private static float LerpFloat(float a, float b, float t)
		{
			return a + (b - a) * t;
		}

		private static Vector3 LerpVector3(Vector3 a, Vector3 b, float t)
		{
			return new Vector3(LerpFloat(a.x, b.x, t), LerpFloat(a.y, b.y, t), LerpFloat(a.z, b.z, t));
		}

		private static float Snap(float value, bool snapping)
		{
			return snapping ? (float)Math.Round(value) : value;
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return To(target, () => target.localScale, v => target.localScale = v, endValue, duration, LerpVector3);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return To(target, () => target.position,
				v => target.position = new Vector3(Snap(v.x, snapping), Snap(v.y, snapping), Snap(v.z, snapping)),
				endValue, duration, LerpVector3);
		}

		public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return To(target, () => target.position.y, y =>
			{
				Vector3 p = target.position;
				target.position = new Vector3(p.x, Snap(y, snapping), p.z);
			}, endValue, duration, LerpFloat);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return To(target, () => target.localPosition.y, y =>
			{
				Vector3 p = target.localPosition;
				target.localPosition = new Vector3(p.x, Snap(y, snapping), p.z);
			}, endValue, duration, LerpFloat);
		}

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return To(target, () => target.anchoredPosition,
				v => target.anchoredPosition = new Vector2(Snap(v.x, snapping), Snap(v.y, snapping)),
				endValue, duration, (a, b, t) => new Vector2(LerpFloat(a.x, b.x, t), LerpFloat(a.y, b.y, t)));
		}

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return To(target, () => target.color.a, a =>
			{
				Color c = target.color;
				target.color = new Color(c.r, c.g, c.b, a);
			}, endValue, duration, LerpFloat);
		}

		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
		{
			return To(target, () => target.color, c => target.color = c, endValue, duration,
				(a, b, t) => new Color(LerpFloat(a.r, b.r, t), LerpFloat(a.g, b.g, t), LerpFloat(a.b, b.b, t), LerpFloat(a.a, b.a, t)));
		}
	}
}
