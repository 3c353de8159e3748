// Stand-in for UnityEngine.GameObject (Unity engine core): a named, tagged, layered container of components
// with a Transform, active state propagated down the hierarchy with OnEnable/OnDisable.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal int m_sceneHandle;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool active)
        {
            this.name = name;
            m_activeSelf = active;
            m_sceneHandle = SceneManagement.SceneManager.ActiveHandle;
            m_transform = (Transform)Lifecycle.Construct(typeof(Transform), this);
            m_components.Add(m_transform);
            Lifecycle.RegisterGameObject(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf) return false;
                var p = m_transform.m_parent;
                return p == null || p.m_gameObject.activeInHierarchy;
            }
        }
        /// <summary>
        /// Any string is taken as a tag here, and null becomes "Untagged"; Unity throws for a tag
        /// that is not defined in the project.
        /// </summary>
        public string tag { get { return m_tag; } set { m_tag = value ?? "Untagged"; } }
        public int layer { get; set; }
        public bool CompareTag(string tag) { return m_tag == tag; }

        public void SetActive(bool value)
        {
            // A destroyed GameObject silently ignores SetActive here, while Unity throws
            // MissingReferenceException when a destroyed GameObject is used.
            if (m_destroyed || m_activeSelf == value) return;
            m_activeSelf = value;
            Lifecycle.SyncHierarchy(this);
        }

        /// <summary>
        /// Only the whole name is compared here; Unity also reads a name containing '/' as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Lifecycle.LiveGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType) { return Lifecycle.AddComponent(this, componentType); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return Walk(m_transform, includeInactive).SelectMany(g => g.GetComponents<T>()).FirstOrDefault();
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Walk(m_transform, includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        }
        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            return Parents(includeInactive).SelectMany(g => g.GetComponents<T>()).FirstOrDefault();
        }
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            return Parents(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        }

        static IEnumerable<GameObject> Walk(Transform t, bool includeInactive)
        {
            var go = t.m_gameObject;
            if (go.m_destroyed || (!includeInactive && !go.activeInHierarchy)) yield break;
            yield return go;
            foreach (var c in t.m_children.ToArray())
                foreach (var g in Walk(c, includeInactive)) yield return g;
        }
        IEnumerable<GameObject> Parents(bool includeInactive)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
                if (includeInactive || t.m_gameObject.activeInHierarchy) yield return t.m_gameObject;
        }
    }
}
