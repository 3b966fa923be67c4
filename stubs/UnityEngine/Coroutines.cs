// Stand-in for Unity's coroutine types (Coroutine, YieldInstruction, WaitForSeconds, WaitWhile,
// CustomYieldInstruction, AsyncOperation): the engine loop resumes them frame by frame.
namespace UnityEngine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;

        internal readonly IEnumerator routine;

        internal bool done;

        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

        private object waitFor;

        private int resumeFrame;

        private float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            stack.Clear();
            EngineLoop.coroutines.Remove(this);
        }

        internal bool Ready
        {
            get
            {
                if (waitFor is WaitForSeconds)
                {
                    return Time.frameCount >= resumeFrame && Time.time >= resumeTime;
                }
                if (waitFor is Coroutine other)
                {
                    return other.done;
                }
                if (waitFor is AsyncOperation operation)
                {
                    return operation.isDone;
                }
                return Time.frameCount >= resumeFrame;
            }
        }

        // Runs the routine (and the routines it yields) up to its next wait.
        internal void Step()
        {
            while (!done)
            {
                if (stack.Count == 0)
                {
                    Stop();
                    return;
                }
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, owner);
                    Stop();
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitFor = current;
                resumeFrame = Time.frameCount + 1;
                if (current is WaitForSeconds wait)
                {
                    resumeTime = Time.time + wait.seconds;
                }
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone
        {
            // This stub always reports true, so yielding a plain AsyncOperation resumes on the
            // next frame; Unity's reports whether the real operation has finished.
            get { return true; }
        }
    }
}
