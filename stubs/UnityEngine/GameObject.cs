// Stand-in for the Unity engine: GameObject, with activation and component lists.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] private Transform m_Transform;
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_ActiveInHierarchy;
        [NonSerialized] internal int m_Layer;
        [NonSerialized] private bool m_Dying;

        public GameObject(string name) : this(name, false, true)
        {
            m_ActiveInHierarchy = true;
        }

        public GameObject(string name, params Type[] components)
            : this(name, components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0, true)
        {
            m_ActiveInHierarchy = true;
            if (components == null) return;
            foreach (Type t in components)
            {
                if (t != null && !typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        // Engine use: a root object with no messages sent; the caller activates it.
        internal GameObject(string name, bool rect, bool activeSelf)
        {
            this.name = name;
            m_ActiveSelf = activeSelf;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            this.components.Add(m_Transform);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public int layer
        {
            get { return m_Layer; }
            set
            {
                if (value < 0 || value > 31) throw new ArgumentException("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                m_Layer = value;
            }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get { return m_ActiveInHierarchy; }
        }

        public void SetActive(bool value)
        {
            // On a destroyed object this returns silently, whereas Unity throws a
            // MissingReferenceException when a destroyed GameObject is used.
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            RefreshActive();
        }

        // ---- activation ----

        // Recomputes activeInHierarchy below here and sends the messages for what changed.
        internal void RefreshActive()
        {
            List<GameObject> changed = new List<GameObject>();
            CollectChanges(changed);
            for (int i = 0; i < changed.Count; i++)
            {
                GameObject go = changed[i];
                if (go.m_Destroyed) continue;
                if (go.m_ActiveInHierarchy) go.SendActivated();
                else go.SendDeactivated();
            }
        }

        private void CollectChanges(List<GameObject> changed)
        {
            Transform p = m_Transform.m_Parent;
            bool now = m_ActiveSelf && !m_Dying && (p == null || p.m_GameObject.m_ActiveInHierarchy);
            if (now == m_ActiveInHierarchy) return;
            m_ActiveInHierarchy = now;
            changed.Add(this);
            List<Transform> kids = m_Transform.m_Children;
            for (int i = 0; i < kids.Count; i++) kids[i].m_GameObject.CollectChanges(changed);
        }

        private void SendActivated()
        {
            Component[] list = components.ToArray();
            for (int i = 0; i < list.Length; i++)
            {
                if (!m_ActiveInHierarchy) return;
                Behaviour b = list[i] as Behaviour;
                if (b != null && !b.m_Destroyed) b.Activate();
            }
        }

        private void SendDeactivated()
        {
            Component[] list = components.ToArray();
            for (int i = 0; i < list.Length; i++)
            {
                if (m_ActiveInHierarchy) return;
                Behaviour b = list[i] as Behaviour;
                if (b != null && !b.m_Destroyed) b.Deactivate();
            }
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (typeof(RectTransform).IsAssignableFrom(componentType) && !(m_Transform is RectTransform))
            {
                ReplaceTransform(new RectTransform());
                return m_Transform;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) return m_Transform;
            // RequireComponent and DisallowMultipleComponent attributes are not read here, whereas
            // Unity's AddComponent first adds the required components and refuses a disallowed
            // duplicate.
            Component c = AddComponentSilently(componentType);
            if (c == null) return null;
            Behaviour b = c as Behaviour;
            if (b != null && m_ActiveInHierarchy) b.Activate();
            return c;
        }

        // Engine use: creates and attaches a component without sending messages.
        internal Component AddComponentSilently(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + (componentType == null ? "null" : componentType.FullName));
                return null;
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            components.Add(c);
            c.OnAttached();
            return c;
        }

        private void ReplaceTransform(Transform t)
        {
            Transform old = m_Transform;
            t.m_GameObject = this;
            t.CopyLocalFrom(old);
            t.TakeHierarchyFrom(old);
            components[components.IndexOf(old)] = t;
            m_Transform = t;
            old.MarkDestroyed();
        }

        internal void RemoveComponent(Component c)
        {
            components.Remove(c);
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i] is T found) return found;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            for (int i = 0; i < components.Count; i++)
            {
                if (type.IsInstanceOfType(components[i])) return components[i];
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            GetComponents(found);
            return found.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i] is T found) results.Add(found);
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        // Depth first, this object first; inactive objects are skipped unless includeInactive.
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !m_ActiveInHierarchy) return default(T);
            T here = GetComponent<T>();
            if (here != null) return here;
            List<Transform> kids = m_Transform.m_Children;
            for (int i = 0; i < kids.Count; i++)
            {
                T found = kids[i].m_GameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !m_ActiveInHierarchy) return;
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i] is T c) found.Add(c);
            }
            List<Transform> kids = m_Transform.m_Children;
            for (int i = 0; i < kids.Count; i++) kids[i].m_GameObject.CollectInChildren(found, includeInactive);
        }

        // This object, then its parents; only active objects unless includeInactive.
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                GameObject go = t.m_GameObject;
                if (!includeInactive && !go.m_ActiveInHierarchy) continue;
                T found = go.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        // ---- destruction ----

        internal override void DestroyCore()
        {
            if (m_Destroyed || m_Dying) return;
            List<GameObject> tree = new List<GameObject>();
            CollectTree(tree);
            // Deactivate the whole tree: OnDisable where enabled.
            foreach (GameObject go in tree) go.m_Dying = true;
            RefreshActive();
            // Leave the parent.
            m_Transform.SetParentInternal(null);
            // OnDestroy on the components that woke up, then mark everything dead.
            foreach (GameObject go in tree)
            {
                Component[] list = go.components.ToArray();
                foreach (Component c in list)
                {
                    if (!c.m_Destroyed) c.DestroyFromObject();
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components) c.MarkDestroyed();
                go.MarkDestroyed();
            }
        }

        private void CollectTree(List<GameObject> tree)
        {
            tree.Add(this);
            List<Transform> kids = m_Transform.m_Children;
            for (int i = 0; i < kids.Count; i++) kids[i].m_GameObject.CollectTree(tree);
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}
