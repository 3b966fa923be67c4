// Stand-in for DOTween's DG.Tweening.Tween, Tweener and Sequence: a working replacement. A tween moves its value
// from the value it finds when first reached to its end value over its duration (eased, looped), a sequence places
// tweens, intervals and callbacks on one timeline and runs them in order as DOTween steps it each frame.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease
	{
		Linear,
		OutQuad,
		OutSine,
		InCubic,
		InCirc,
		InQuart,
		OutQuart
	}

	public enum LoopType
	{
		Restart,
		Yoyo
	}

	public abstract class Tween
	{
		internal float duration;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal Ease ease = Ease.OutQuad;
		/// <summary>False once killed or completed.</summary>
		internal bool active = true;
		internal bool isComplete;
		internal bool started;
		internal bool nested;
		internal float position;

		/// <summary>Length of all loops; infinite for loops below zero.</summary>
		internal float FullDuration
		{
			get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
		}

		/// <summary>Sets the tween to a time on its own timeline (0..FullDuration).</summary>
		internal abstract void GotoPosition(float time, bool fireCallbacks);

		/// <summary>Tells whether the object the tween drives is gone.</summary>
		internal virtual bool TargetDestroyed
		{
			get { return false; }
		}

		/// <summary>Moves a top-level tween on by deltaTime; answers true when it has completed.</summary>
		internal bool Step(float deltaTime)
		{
			position += deltaTime;
			if (loops < 0)
			{
				if (duration > 0 && position > 2 * duration)
				{
					// an even number of whole loops keeps the yoyo direction
					position %= 2 * duration;
				}
				GotoPosition(position, true);
				return false;
			}
			if (position >= FullDuration)
			{
				position = FullDuration;
				GotoPosition(position, true);
				isComplete = true;
				return true;
			}
			GotoPosition(position, true);
			return false;
		}

		internal void DoKill(bool complete)
		{
			if (!active)
			{
				return;
			}
			if (complete && loops >= 0)
			{
				position = FullDuration;
				GotoPosition(position, false);
				isComplete = true;
			}
			MarkKilled();
		}

		internal virtual void MarkKilled()
		{
			active = false;
		}

		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.Linear:
					return t;
				case Ease.OutSine:
					return (float)Math.Sin(t * Math.PI / 2);
				case Ease.InCubic:
					return t * t * t;
				case Ease.InCirc:
					return -((float)Math.Sqrt(1 - t * t) - 1);
				case Ease.InQuart:
					return t * t * t * t;
				case Ease.OutQuart:
					t -= 1;
					return -(t * t * t * t - 1);
				default:
					return -t * (t - 2);
			}
		}

		internal static void Invoke(TweenCallback callback)
		{
			try
			{
				callback();
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError("DOTween: a tween callback failed: " + e);
			}
		}
	}

	public abstract class Tweener : Tween
	{
		internal abstract void Startup();

		/// <summary>Applies the eased value for a fraction 0..1 of one loop.</summary>
		internal abstract void Apply(float fraction);

		internal override void GotoPosition(float time, bool fireCallbacks)
		{
			if (!started)
			{
				started = true;
				Startup();
			}
			if (TargetDestroyed)
			{
				return;
			}
			float fraction;
			int loop;
			if (duration <= 0)
			{
				fraction = 1;
				loop = Math.Max(loops, 1) - 1;
			}
			else if (loops >= 0 && time >= FullDuration)
			{
				fraction = 1;
				loop = loops - 1;
			}
			else
			{
				loop = (int)(time / duration);
				fraction = (time - loop * duration) / duration;
			}
			if (loopType == LoopType.Yoyo && loop % 2 == 1)
			{
				fraction = 1 - fraction;
			}
			Apply(fraction);
		}
	}

	/// <summary>A tweener of one value of type T, read and written through the getter and setter.</summary>
	internal sealed class TweenerCore<T> : Tweener
	{
		private readonly UnityEngine.Object target;
		private readonly Func<T> getter;
		private readonly Action<T> setter;
		private readonly T endValue;
		private readonly Func<T, T, float, T> lerp;
		private T startValue;

		public TweenerCore(UnityEngine.Object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
		{
			this.target = target;
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration;
			this.lerp = lerp;
		}

		internal override bool TargetDestroyed
		{
			get { return !ReferenceEquals(target, null) && target == null; }
		}

		internal override void Startup()
		{
			if (!TargetDestroyed)
			{
				startValue = getter();
			}
		}

		internal override void Apply(float fraction)
		{
			if (fraction >= 1)
			{
				setter(endValue);
			}
			else if (fraction <= 0)
			{
				setter(startValue);
			}
			else
			{
				setter(lerp(startValue, endValue, Evaluate(ease, fraction)));
			}
		}
	}

	public sealed class Sequence : Tween
	{
		private class Item
		{
			public float Start;
			public int Order;
			public Tween Tween;
			public TweenCallback Callback;
		}

		private readonly List<Item> items = new List<Item>();
		private bool sorted = true;
		private float lastTime = -1;

		internal Sequence()
		{
			duration = 0;
		}

		internal void InsertTween(float atPosition, Tween tween)
		{
			DOTween.RemoveFromTopLevel(tween);
			tween.nested = true;
			items.Add(new Item { Start = atPosition, Order = items.Count, Tween = tween });
			sorted = false;
			duration = Math.Max(duration, atPosition + tween.FullDuration);
		}

		internal void InsertCallback(float atPosition, TweenCallback callback)
		{
			items.Add(new Item { Start = atPosition, Order = items.Count, Callback = callback });
			sorted = false;
			duration = Math.Max(duration, atPosition);
		}

		internal void Prepend(float interval)
		{
			foreach (Item item in items)
			{
				item.Start += interval;
			}
			duration += interval;
		}

		internal override void GotoPosition(float time, bool fireCallbacks)
		{
			started = true;
			if (!sorted)
			{
				items.Sort((a, b) => a.Start != b.Start ? a.Start.CompareTo(b.Start) : a.Order.CompareTo(b.Order));
				sorted = true;
			}
			float from = lastTime;
			lastTime = time;
			foreach (Item item in items)
			{
				if (!active && !isComplete)
				{
					// killed by one of its own callbacks
					return;
				}
				if (item.Callback != null)
				{
					if (fireCallbacks && from < item.Start && item.Start <= time)
					{
						Invoke(item.Callback);
					}
				}
				else if (time >= item.Start && from < item.Start + item.Tween.FullDuration)
				{
					item.Tween.GotoPosition(Math.Min(time - item.Start, item.Tween.FullDuration), fireCallbacks);
				}
			}
		}

		internal override void MarkKilled()
		{
			base.MarkKilled();
			foreach (Item item in items)
			{
				if (item.Tween != null)
				{
					item.Tween.MarkKilled();
				}
			}
		}
	}
}
