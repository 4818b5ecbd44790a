// Stand-in for Unity's coroutines and yield instructions, resumed by the host's frame loop on simulated time.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    /// <summary>A running coroutine: a stack of enumerators, waiting on a frame, a time, or another coroutine.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        int resumeFrame;
        float resumeTime = -1f;
        Coroutine awaited;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            finished = true;
            owner.coroutines.Remove(this);
        }

        internal bool Ready =>
            !finished && Time.frameCount >= resumeFrame
            && (resumeTime < 0f || Time.time >= resumeTime)
            && (awaited == null || awaited.finished);

        /// <summary>Runs the routine until its next yield, as StartCoroutine and each resume do.</summary>
        internal void Advance()
        {
            resumeTime = -1f;
            awaited = null;
            while (!finished)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (System.Exception e) { Debug.LogException(e); Stop(); return; }
                if (finished) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                resumeFrame = Time.frameCount + 1;
                if (current is WaitForSeconds seconds) resumeTime = Time.time + seconds.seconds;
                else if (current is Coroutine other) awaited = other;
                return;
            }
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Waits on the unscaled clock; reusable, as each wait starts when it is first asked.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        float until = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < until;
                if (!wait) until = -1f;
                return wait;
            }
        }

        public override void Reset() { until = -1f; }
    }
}
