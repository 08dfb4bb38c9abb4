// Stand-in for the Unity engine's coroutines and yield instructions, resumed by the host's frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction
    {
        // A yield instruction of a stand-in overrides this to keep a coroutine waiting.
        internal virtual bool HostKeepWaiting() => false;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        // The wait starts when first checked and re-arms once over, so one instance can be yielded again.
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < until - 1e-6f;
                if (!wait) until = -1f;
                return wait;
            }
        }
        public override void Reset() => until = -1f;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, EndOfFrame, FixedUpdate }
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float resumeAt;
        internal Phase phase = Phase.Update;
        internal bool done;

        internal static readonly List<Coroutine> all = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
            all.Add(this);
        }

        internal override bool HostKeepWaiting() => !done;

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
            all.Remove(this);
        }

        bool Ready(Phase now)
        {
            if (done) return false;
            if (phase != now) return false;
            switch (waitingOn)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= resumeAt - 1e-5f;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case YieldInstruction y: return !y.HostKeepWaiting();
                default: return true;
            }
        }

        // Runs the coroutine until its next yield.
        internal void Advance()
        {
            lastAdvancedFrame = Time.frameCount;
            while (!done)
            {
                if (Object.IsNull(owner)) { Stop(); return; }
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                var y = top.Current;
                phase = Phase.Update;
                waitingOn = null;
                switch (y)
                {
                    case WaitForSeconds w: waitingOn = w; resumeAt = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: phase = Phase.EndOfFrame; return;
                    case WaitForFixedUpdate _: phase = Phase.FixedUpdate; return;
                    case CustomYieldInstruction c:
                        if (!c.keepWaiting) { waitingOn = null; return; }
                        waitingOn = c; return;
                    case IEnumerator nested: stack.Push(nested); continue;
                    case YieldInstruction other: waitingOn = other; return;
                    default: return;
                }
            }
        }

        // Resumes every coroutine that is due in this phase of the frame.
        internal static void RunPhase(Phase now)
        {
            foreach (var c in all.ToList())
            {
                if (now == Phase.Update && c.lastAdvancedFrame == Time.frameCount) continue;
                if (c.Ready(now)) c.Advance();
            }
        }
        internal int lastAdvancedFrame = -1;

        internal static void Clear() => all.Clear();
    }
}
