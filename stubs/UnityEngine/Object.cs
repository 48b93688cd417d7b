// Stand-in for the Unity engine: the base Object with its registry, destruction and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        // Registry: live instances per exact runtime type, in creation order.
        private static readonly Dictionary<Type, List<Object>> byType = new Dictionary<Type, List<Object>>();
        private static readonly Dictionary<Type, int> deadCount = new Dictionary<Type, int>();
        private static readonly Dictionary<Type, Type[]> matchCache = new Dictionary<Type, Type[]>();
        private static int nextId;

        [NonSerialized] private string m_Name = "";
        [NonSerialized] private readonly int m_InstanceID;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal bool m_DestroyPending;

        public Object()
        {
            m_InstanceID = ++nextId;
            Type t = GetType();
            List<Object> list;
            if (!byType.TryGetValue(t, out list))
            {
                list = new List<Object>();
                byType[t] = list;
                matchCache.Clear();
            }
            list.Add(this);
        }

        public string name
        {
            get { return NameCore; }
            set { NameCore = value; }
        }

        // Components forward their name to their GameObject.
        internal virtual string NameCore
        {
            get { return m_Name; }
            set { m_Name = value ?? ""; }
        }

        [field: NonSerialized] public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return this == o;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        // ---- registry ----

        // Live instances of T (any activity state), in creation order per type.
        internal static IEnumerable<T> AllLive<T>() where T : class
        {
            foreach (Type t in Matching(typeof(T)))
            {
                List<Object> list = byType[t];
                int n = list.Count;
                for (int i = 0; i < n && i < list.Count; i++)
                {
                    Object o = list[i];
                    if (!o.m_Destroyed) yield return o as T;
                }
            }
        }

        private static Type[] Matching(Type wanted)
        {
            Type[] types;
            if (!matchCache.TryGetValue(wanted, out types))
            {
                List<Type> found = new List<Type>();
                foreach (Type t in byType.Keys)
                {
                    if (wanted.IsAssignableFrom(t)) found.Add(t);
                }
                types = found.ToArray();
                matchCache[wanted] = types;
            }
            return types;
        }

        private static void Unregister(Object o)
        {
            Type t = o.GetType();
            int dead;
            deadCount.TryGetValue(t, out dead);
            dead++;
            List<Object> list = byType[t];
            if (dead > 64 && dead * 2 > list.Count)
            {
                list.RemoveAll(x => x.m_Destroyed);
                dead = 0;
            }
            deadCount[t] = dead;
        }

        // ---- destruction ----

        private struct Timed
        {
            public Object Target;
            public double Due;
        }

        private static readonly List<Object> destroyNow = new List<Object>();
        private static readonly List<Timed> destroyLater = new List<Timed>();

        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj.m_DestroyPending) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            obj.m_DestroyPending = true;
            destroyNow.Add(obj);
        }

        public static void Destroy(Object obj, float t)
        {
            if (t <= 0f)
            {
                Destroy(obj);
                return;
            }
            if (IsNull(obj)) return;
            destroyLater.Add(new Timed { Target = obj, Due = Time.timeD + t });
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        /// <summary>
        /// The allowDestroyingAssets flag is ignored here; Unity refuses to destroy an asset unless
        /// it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            obj.DestroyCore();
        }

        // Scene loads tear nothing down here, so there is nothing to keep.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // Runs the destroys due at the end of a frame (frame driver).
        internal static void RunDestroys()
        {
            for (int i = destroyLater.Count - 1; i >= 0; i--)
            {
                if (destroyLater[i].Due <= Time.timeD + Time.Tolerance)
                {
                    Destroy(destroyLater[i].Target);
                    destroyLater.RemoveAt(i);
                }
            }
            // Destroys requested by OnDestroy run in the same pass.
            for (int i = 0; i < destroyNow.Count; i++)
            {
                Object o = destroyNow[i];
                o.m_DestroyPending = false;
                if (!o.m_Destroyed) o.DestroyCore();
            }
            destroyNow.Clear();
        }

        // Actually destroys; overridden by GameObject and Component.
        internal virtual void DestroyCore()
        {
            MarkDestroyed();
        }

        internal void MarkDestroyed()
        {
            if (m_Destroyed) return;
            m_Destroyed = true;
            Unregister(this);
        }

        // ---- finding ----

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (T o in AllLive<T>())
            {
                if (IsFindable(o)) return o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (T o in AllLive<T>())
            {
                if (IsFindable(o)) found.Add(o);
            }
            return found.ToArray();
        }

        private static bool IsFindable(Object o)
        {
            GameObject go = o as GameObject;
            if (go != null) return go.activeInHierarchy;
            Component c = o as Component;
            if (c != null)
            {
                if (!c.gameObject.activeInHierarchy) return false;
                Behaviour b = c as Behaviour;
                return b == null || b.enabled;
            }
            return true;
        }

        // ---- cloning ----

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, false, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, false, true, position, rotation);
        }

        // Non-engine objects (materials, meshes...) override this to copy themselves.
        internal virtual Object CloneSelf()
        {
            Object copy = (Object)Activator.CreateInstance(GetType(), true);
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            map[this] = copy;
            CopyFields(this, copy, typeof(Object), map);
            return copy;
        }

        private static Object Clone(Object original, Transform parent, bool worldStays, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy = original.CloneSelf();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<GameObject> srcs = new List<GameObject>();
            GameObject root = CloneTree(srcGo, map, srcs);
            root.name = srcGo.name + "(Clone)";
            // Field values, with references into the hierarchy remapped.
            foreach (GameObject s in srcs)
            {
                List<Component> sc = s.components;
                for (int i = 0; i < sc.Count; i++)
                {
                    Object target;
                    if (sc[i] is Transform || !map.TryGetValue(sc[i], out target)) continue;
                    CopyFields(sc[i], target, typeof(Component), map);
                }
            }
            // Pose.
            Transform rt = root.transform, st = srcGo.transform;
            if (setPose)
            {
                if (parent != null) rt.SetParentInternal(parent);
                rt.position = position;
                rt.rotation = rotation;
            }
            else if (parent != null)
            {
                rt.SetParentInternal(parent);
                if (worldStays)
                {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                }
            }
            else
            {
                rt.localPosition = st.position;
                rt.localRotation = st.rotation;
            }
            // Messages for the parts that are active in the hierarchy.
            root.RefreshActive();
            Object result = map[original];
            return result;
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<GameObject> srcs)
        {
            GameObject go = new GameObject(src.name, src.transform is RectTransform, src.activeSelf);
            go.m_Layer = src.m_Layer;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            srcs.Add(src);
            map[src.transform] = go.transform;
            go.transform.CopyLocalFrom(src.transform);
            List<Component> sc = src.components;
            for (int i = 0; i < sc.Count; i++)
            {
                Component c = sc[i];
                if (c is Transform || c.m_Destroyed) continue;
                Component n = go.AddComponentSilently(c.GetType());
                map[c] = n;
            }
            Transform t = src.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                GameObject child = CloneTree(t.GetChild(i).gameObject, map, srcs);
                child.transform.SetParentInternal(go.transform);
            }
            return go;
        }

        // ---- field copy ----

        private static readonly Dictionary<Type, FieldInfo[]> copyFields = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] FieldsToCopy(Type t, Type stop)
        {
            FieldInfo[] fields;
            if (copyFields.TryGetValue(t, out fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type k = t; k != null && k != stop && k != typeof(Object); k = k.BaseType)
            {
                foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Unity's Instantiate copies only serialised fields, meaning public ones and
                    // those marked [SerializeField]. This filter also takes private fields without
                    // that mark, auto-property backing fields included, which in a Unity clone
                    // would keep their initial values.
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    list.Add(f);
                }
            }
            fields = list.ToArray();
            copyFields[t] = fields;
            return fields;
        }

        /// <summary>
        /// Unity gives a clone its own copies of fields and array or list elements of a
        /// [Serializable] class type. Here such a field keeps the clone's constructor value, and
        /// such elements are shared with the original by reference.
        /// </summary>
        private static void CopyFields(Object from, Object to, Type stop, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in FieldsToCopy(from.GetType(), stop))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(from);
                if (ft.IsValueType || ft == typeof(string))
                {
                    f.SetValue(to, v);
                }
                else if (typeof(Object).IsAssignableFrom(ft))
                {
                    f.SetValue(to, Remap(v, map));
                }
                else if (ft.IsArray)
                {
                    if (v == null)
                    {
                        f.SetValue(to, null);
                        continue;
                    }
                    Array a = (Array)v;
                    Array b = Array.CreateInstance(ft.GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) b.SetValue(Remap(a.GetValue(i), map), i);
                    f.SetValue(to, b);
                }
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                {
                    if (v == null)
                    {
                        f.SetValue(to, null);
                        continue;
                    }
                    IList a = (IList)v;
                    IList b = (IList)Activator.CreateInstance(ft, a.Count);
                    for (int i = 0; i < a.Count; i++) b.Add(Remap(a[i], map));
                    f.SetValue(to, b);
                }
                // Any other reference type keeps the clone's own constructor value.
            }
        }

        private static object Remap(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object;
            if (ReferenceEquals(o, null)) return v;
            Object m;
            return map.TryGetValue(o, out m) ? m : v;
        }
    }
}
