// Stand-in for DOTween's tween and sequence settings (TweenSettingsExtensions, TweenExtensions): ease, loops,
// timeline building, kill and play state, as the views call them.
namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		/// <summary>loops -1 repeats forever.</summary>
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tweener
		{
			t.loops = loops == 0 ? 1 : loops;
			t.loopType = loopType;
			return t;
		}

		public static Sequence Append(this Sequence s, Tween t)
		{
			s.InsertTween(s.duration, t);
			return s;
		}

		public static Sequence Insert(this Sequence s, float atPosition, Tween t)
		{
			s.InsertTween(atPosition, t);
			return s;
		}

		public static Sequence AppendInterval(this Sequence s, float interval)
		{
			s.duration += interval;
			return s;
		}

		public static Sequence PrependInterval(this Sequence s, float interval)
		{
			s.Prepend(interval);
			return s;
		}

		public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
		{
			s.InsertCallback(s.duration, callback);
			return s;
		}

		public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
		{
			s.InsertCallback(atPosition, callback);
			return s;
		}
	}

	public static class TweenExtensions
	{
		/// <summary>Stops the tween; with complete it first jumps to its end (a sequence's own callbacks don't fire then).</summary>
		public static void Kill(this Tween t, bool complete = false)
		{
			t.DoKill(complete);
		}

		public static bool IsPlaying(this Tween t)
		{
			return t.active && !t.isComplete;
		}
	}
}
