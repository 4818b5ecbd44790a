// Stand-in for Unity's UnityEvent and UnityAction: a persistent-free listener list invoked in order.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal readonly List<UnityAction> listeners = new List<UnityAction>();
        public void RemoveAllListeners() => listeners.Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        internal void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}
