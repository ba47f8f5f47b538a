// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent, whose listeners the host
// adds in code where a scene would wire them in the inspector.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public abstract class UnityEventBase<TCall> where TCall : Delegate
    {
        protected readonly List<TCall> calls = new List<TCall>();

        public void AddListener(TCall call)
        {
            calls.Add(call);
        }

        public void RemoveListener(TCall call)
        {
            calls.Remove(call);
        }
    }

    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray())
            {
                call(arg0);
            }
        }
    }
}
