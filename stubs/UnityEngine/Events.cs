// Stand-in for the Unity engine (UnityEngine.Events, UnityEngine.Assertions): events with runtime listeners.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public abstract class UnityEventBase
    {
        private readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners() => listeners.Clear();

        protected void Add(Delegate listener) => listeners.Add(listener);

        protected void Remove(Delegate listener) => listeners.Remove(listener);

        // As in Unity, a listener whose target object has been destroyed is not called.
        protected T[] Calls<T>() where T : Delegate => listeners.Where(l => !(l.Target is Object o) || o).Cast<T>().ToArray();
    }

    /// <summary>
    /// Unity's UnityEvent also has RemoveListener and persistent listeners set in the inspector;
    /// this stub has neither, so a listener added here stays until RemoveAllListeners.
    /// </summary>
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke()
        {
            foreach (var call in Calls<UnityAction>())
                call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0)
        {
            foreach (var call in Calls<UnityAction<T0>>())
                call(arg0);
        }
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var call in Calls<UnityAction<T0, T1>>())
                call(arg0, arg1);
        }
    }

    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var call in Calls<UnityAction<T0, T1, T2>>())
                call(arg0, arg1, arg2);
        }
    }
}

namespace UnityEngine.Assertions
{
}
