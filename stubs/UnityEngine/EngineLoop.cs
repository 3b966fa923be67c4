// The stand-in engine's driver (no Unity counterpart): runs frames for all live behaviours, as Unity's player loop does.
namespace UnityEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public static class EngineLoop
    {
        // Awoken behaviours in the order they woke.
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();

        // Task continuations the frame's code schedules run on the main thread at the start of the
        // next frame, as the SDKs' main-thread dispatch does, so no frame depends on a worker thread.
        private sealed class MainThreadScheduler : System.Threading.Tasks.TaskScheduler
        {
            internal readonly List<System.Threading.Tasks.Task> queued = new List<System.Threading.Tasks.Task>();

            protected override void QueueTask(System.Threading.Tasks.Task task)
            {
                queued.Add(task);
            }

            protected override bool TryExecuteTaskInline(System.Threading.Tasks.Task task, bool taskWasPreviouslyQueued)
            {
                return false;
            }

            protected override IEnumerable<System.Threading.Tasks.Task> GetScheduledTasks()
            {
                return queued;
            }

            internal void RunQueued()
            {
                foreach (System.Threading.Tasks.Task task in queued.ToArray())
                {
                    queued.Remove(task);
                    TryExecuteTask(task);
                }
            }
        }

        private static readonly MainThreadScheduler mainThread = new MainThreadScheduler();

        public static void RunFrame(float deltaTime)
        {
            mainThread.RunQueued();
            System.Threading.Tasks.Task frame = new System.Threading.Tasks.Task(() => Frame(deltaTime));
            frame.Start(mainThread);
            mainThread.RunQueued();
            frame.GetAwaiter().GetResult();
        }

        private static void Frame(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            Input.BeginFrame();

            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.live && !b.started && !b.destroyed)
                {
                    b.started = true;
                    b.SendMessageInternal("Start");
                }
            }

            // As Unity's maximum delta time (1/3 s), a long frame runs at most that much of fixed steps.
            for (int steps = 0; Time.FixedStepDue; steps++)
            {
                if (steps * Time.fixedDeltaTime >= 1f / 3f)
                {
                    Time.SkipFixedSteps();
                    break;
                }
                Time.BeginFixedStep();
                Send("FixedUpdate");
                Time.EndFixedStep();
            }

            Send("Update");
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && c.owner && c.Ready)
                {
                    c.Step();
                }
            }
            Send("LateUpdate");
            ProcessDestroyQueue(false);
        }

        private static void Send(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.live && b.started && !b.destroyed && b.HasMessage(message))
                {
                    b.SendMessageInternal(message);
                }
            }
        }

        internal static void QueueDestroy(Object obj, float time)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, time));
        }

        private static void ProcessDestroyQueue(bool all)
        {
            while (true)
            {
                KeyValuePair<Object, float> entry = destroyQueue.FirstOrDefault(e => all || e.Value <= Time.time);
                if (entry.Key is null)
                {
                    return;
                }
                destroyQueue.Remove(entry);
                entry.Key.DestroyNow();
            }
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.destroyed && b.isActiveAndEnabled)
                {
                    b.SendMessageInternal("OnApplicationPause", paused);
                }
            }
        }

        public static void SendApplicationFocus(bool focus)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.destroyed && b.isActiveAndEnabled)
                {
                    b.SendMessageInternal("OnApplicationFocus", focus);
                }
            }
        }

        public static void PressKey(KeyCode key)
        {
            Input.Press(key);
        }

        public static void Reset()
        {
            ProcessDestroyQueue(true);
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null)
                {
                    go.DestroyNow();
                }
            }
            GameObject.all.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            mainThread.queued.Clear();
            Time.Reset();
            Input.Reset();
            Social.Reset();
            PlayerPrefs.DropCache();
            Application.QuitRequested = false;
        }
    }
}
