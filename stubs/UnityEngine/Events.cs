// Stand-in for the Unity engine: UnityEvent and UnityAction, with listeners that follow a copied object.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent : ICloneRemap
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public int GetListenerCount() { return listeners.Count; }
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
        /// <summary>
        /// This copies listeners added at runtime too, each passed through map; in Unity, listeners
        /// added with AddListener are not serialized, so they do not carry over to an instantiated
        /// copy.
        /// </summary>
        object ICloneRemap.CloneWith(Func<object, object> map)
        {
            UnityEvent copy = (UnityEvent)Activator.CreateInstance(GetType());
            foreach (UnityAction a in listeners) copy.listeners.Add((UnityAction)map(a));
            return copy;
        }
    }

    public class UnityEvent<T0> : ICloneRemap
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg); }
        object ICloneRemap.CloneWith(Func<object, object> map)
        {
            UnityEvent<T0> copy = (UnityEvent<T0>)Activator.CreateInstance(GetType());
            foreach (UnityAction<T0> a in listeners) copy.listeners.Add((UnityAction<T0>)map(a));
            return copy;
        }
    }
}
