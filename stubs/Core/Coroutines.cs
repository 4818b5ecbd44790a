// Stand-in for Unity's coroutines and yield instructions, resumed by the host's frame loop on simulated time.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A running coroutine: a stack of enumerators, resumed a frame after each yield.</summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        int resumeFrame;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            finished = true;
            owner.coroutines.Remove(this);
        }

        internal bool Ready => !finished && Time.frameCount >= resumeFrame;

        /// <summary>Runs the routine until its next yield, as StartCoroutine and each resume do.</summary>
        internal void Advance()
        {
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
                return;
            }
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    /// <summary>Waits on the unscaled clock; reusable, as each wait starts when it is first asked.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float waitTime;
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
    }
}
