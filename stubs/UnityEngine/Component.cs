// Stand-in for the Unity engine: Component and Behaviour.
using System;

namespace UnityEngine
{
    public partial class Component : Object
    {
        // Set by the engine right after the component is created.
        [NonSerialized] internal GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject == null ? null : m_GameObject.transform; }
        }

        internal override string NameCore
        {
            get { return m_GameObject == null ? "" : m_GameObject.name; }
            set { if (m_GameObject != null) m_GameObject.name = value; }
        }

        // Engine hook: right after creation (gameObject set, no messages yet).
        internal virtual void OnAttached()
        {
        }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(false); }

        // Destroy(component): OnDisable/OnDestroy, then it leaves its object.
        internal override void DestroyCore()
        {
            if (m_Destroyed) return;
            DestroyFromObject();
            if (m_GameObject != null) m_GameObject.RemoveComponent(this);
            MarkDestroyed();
        }

        // The messages of a destroy (Behaviour sends them).
        internal virtual void DestroyFromObject()
        {
        }
    }

    public class Behaviour : Component
    {
        // Copied by Instantiate (it is the component's own state).
        private bool m_Enabled = true;

        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_EnabledCalled;
        [NonSerialized] private bool m_DestroySent;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!m_Destroyed) SyncEnabled();
            }
        }

        // The object became active in the hierarchy (or the component was added to an active one).
        internal void Activate()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                SendAwake();
            }
            if (!m_Destroyed) SyncEnabled();
        }

        // The object left the active hierarchy.
        internal void Deactivate()
        {
            SyncEnabled();
            OnObjectDeactivated();
        }

        // Sends OnEnable/OnDisable so that they follow enabled and activeInHierarchy.
        internal void SyncEnabled()
        {
            bool should = m_Enabled && m_Awoken && m_GameObject != null && m_GameObject.m_ActiveInHierarchy;
            if (should && !m_EnabledCalled)
            {
                m_EnabledCalled = true;
                SendEnable();
            }
            else if (!should && m_EnabledCalled)
            {
                m_EnabledCalled = false;
                SendDisable();
            }
        }

        internal override void DestroyFromObject()
        {
            if (m_DestroySent) return;
            m_DestroySent = true;
            if (m_EnabledCalled)
            {
                m_EnabledCalled = false;
                SendDisable();
            }
            OnObjectDeactivated();
            if (m_Awoken) SendDestroy();
        }

        internal virtual void SendAwake() { }
        internal virtual void SendEnable() { }
        internal virtual void SendDisable() { }
        internal virtual void SendDestroy() { }
        internal virtual void OnObjectDeactivated() { }
    }
}
