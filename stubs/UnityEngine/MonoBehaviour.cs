// Stand-in for the Unity engine: MonoBehaviour, its messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal Messages m_Messages;
        [NonSerialized] internal bool m_Started;
        [NonSerialized] internal List<Coroutine> m_Coroutines;

        // Behaviours with a Start/Update/FixedUpdate/LateUpdate, in creation order.
        internal static readonly List<MonoBehaviour> ticking = new List<MonoBehaviour>();

        internal override void OnAttached()
        {
            m_Messages = Messages.For(GetType());
            if (m_Messages.Ticks) ticking.Add(this);
        }

        internal override void SendAwake() { Messages.Call(m_Messages.Awake, this); }
        internal override void SendEnable() { Messages.Call(m_Messages.OnEnable, this); }
        internal override void SendDisable() { Messages.Call(m_Messages.OnDisable, this); }
        internal override void SendDestroy() { Messages.Call(m_Messages.OnDestroy, this); }

        internal override void OnObjectDeactivated()
        {
            StopAllCoroutines();
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || m_GameObject == null || !m_GameObject.m_ActiveInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            if (m_Coroutines == null) m_Coroutines = new List<Coroutine>();
            m_Coroutines.Add(c);
            Coroutine.running.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            if (m_Coroutines == null || m_Coroutines.Count == 0) return;
            Coroutine[] list = m_Coroutines.ToArray();
            m_Coroutines.Clear();
            foreach (Coroutine c in list) c.Stop();
        }

        internal void CoroutineEnded(Coroutine c)
        {
            if (m_Coroutines != null) m_Coroutines.Remove(c);
        }
    }

    // The messages a behaviour type answers, found once per type.
    internal sealed class Messages
    {
        public Action<MonoBehaviour> Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy;
        public bool Ticks;

        private static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();

        public static Messages For(Type t)
        {
            Messages m;
            if (cache.TryGetValue(t, out m)) return m;
            m = new Messages();
            m.Awake = Find(t, "Awake");
            m.OnEnable = Find(t, "OnEnable");
            m.Start = Find(t, "Start");
            m.Update = Find(t, "Update");
            m.FixedUpdate = Find(t, "FixedUpdate");
            m.LateUpdate = Find(t, "LateUpdate");
            m.OnDisable = Find(t, "OnDisable");
            m.OnDestroy = Find(t, "OnDestroy");
            m.Ticks = m.Start != null || m.Update != null || m.FixedUpdate != null || m.LateUpdate != null;
            cache[t] = m;
            return m;
        }

        // A parameterless instance method of that name, public or not, on t or a base type.
        private static Action<MonoBehaviour> Find(Type t, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type k = t; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
            {
                MethodInfo mi = k.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (mi == null || mi.IsGenericMethodDefinition) continue;
                return Bind(mi);
            }
            return null;
        }

        private static Action<MonoBehaviour> Bind(MethodInfo mi)
        {
            Type owner = mi.DeclaringType;
            if (!owner.ContainsGenericParameters)
            {
                string helper = mi.ReturnType == typeof(void) ? "VoidCall"
                    : typeof(IEnumerator).IsAssignableFrom(mi.ReturnType) ? "RoutineCall" : null;
                if (helper != null)
                {
                    MethodInfo make = typeof(Messages).GetMethod(helper, BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(owner);
                    return (Action<MonoBehaviour>)make.Invoke(null, new object[] { mi });
                }
            }
            // Anything else: plain reflection.
            return b =>
            {
                try
                {
                    object r = mi.Invoke(b, null);
                    if (r is IEnumerator e) b.StartCoroutine(e);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException ?? e;
                }
            };
        }

        private static Action<MonoBehaviour> VoidCall<T>(MethodInfo mi) where T : class
        {
            Action<T> d = (Action<T>)mi.CreateDelegate(typeof(Action<T>));
            return b => d(b as T);
        }

        // "IEnumerator Start()" and the like run as a coroutine.
        private static Action<MonoBehaviour> RoutineCall<T>(MethodInfo mi) where T : class
        {
            // Here any message that returns an IEnumerator is started as a coroutine, Update
            // included; Unity accepts this for Start but reports a script error for an Update that
            // is a coroutine.
            Func<T, IEnumerator> d = (Func<T, IEnumerator>)mi.CreateDelegate(typeof(Func<T, IEnumerator>));
            return b =>
            {
                IEnumerator e = d(b as T);
                if (e != null) b.StartCoroutine(e);
            };
        }

        // Calls a message; an exception is logged and the frame goes on.
        public static void Call(Action<MonoBehaviour> message, MonoBehaviour target)
        {
            if (message == null) return;
            try
            {
                message(target);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
            }
        }
    }

    // A running coroutine: a stack of nested routines, resumed once a frame after Update.
    public sealed class Coroutine
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        internal readonly MonoBehaviour Owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private Coroutine waitFor;
        private int lastStepFrame = -1;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            Done = true;
        }

        // Resumes when its wait is over and it has not run yet this frame.
        internal void Tick()
        {
            if (Done) return;
            if (lastStepFrame >= Time.frameCount) return;
            if (waitFor != null && !waitFor.Done) return;
            Step();
        }

        // Runs to the next yield.
        internal void Step()
        {
            lastStepFrame = Time.frameCount;
            waitFor = null;
            while (!Done)
            {
                if (Owner.m_Destroyed)
                {
                    Finish();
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
                    Debug.LogException(e, Owner);
                    Finish();
                    return;
                }
                if (Done) return;
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Finish();
                        return;
                    }
                    continue;
                }
                // Unity waits for what a yield instruction names, such as the seconds of a
                // WaitForSeconds or the end of the frame; here every yielded value that is neither
                // an IEnumerator nor a Coroutine, those included, waits only for the next
                // coroutine pass.
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (y is Coroutine other)
                {
                    if (!other.Done) waitFor = other;
                    return;
                }
                // null or anything else: next frame.
                return;
            }
        }

        private void Finish()
        {
            Done = true;
            Owner.CoroutineEnded(this);
        }

        // The coroutine pass of a frame.
        internal static void RunAll()
        {
            int n = running.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine c = running[i];
                if (!c.Done) c.Tick();
            }
            running.RemoveAll(c => c.Done);
        }
    }
}
