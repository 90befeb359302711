// Stand-in for the Unity engine's UnityEngine.GameObject: components, active state, scene membership, Find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal Transform m_Transform;
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool m_ActiveSelf = true;
        // The scene it lives in; null for prefabs and for clones being built (no messages, no Update, not found by Find).
        [NonSerialized] internal SceneData sceneData;

        /// <summary>
        /// The parameterless constructor gives the object an empty name in this stub, while Unity
        /// names it "New Game Object".
        /// </summary>
        public GameObject() : this("") { }
        public GameObject(string name) : this(name, Engine.activeScene, new Transform()) { }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, SceneData scene, Transform transform)
        {
            this.name = name;
            sceneData = scene;
            Engine.Attach(this, transform);
            if (scene != null) Engine.roots.Add(this);
        }

        public Transform transform => m_Transform;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent is null || m_Transform.m_Parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(sceneData);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Engine.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Engine.Collect(this, includeInactive, list, true);
            return list.Count > 0 ? list[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Engine.Collect(this, includeInactive, list, false);
            return list.ToArray();
        }

        // Active live objects only; a name with '/' is a path (a leading '/' anchors it at a root).
        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var root in Engine.roots.ToArray())
            {
                var hit = FindIn(root, parts, rooted);
                if (hit != null) return hit;
            }
            return null;
        }

        private static GameObject FindIn(GameObject go, string[] parts, bool rootOnly)
        {
            if (!go.m_ActiveSelf || go.destroyed) return null;
            if (go.name == parts[0])
            {
                var t = go.m_Transform;
                for (int i = 1; i < parts.Length && t != null; i++)
                {
                    Transform next = null;
                    foreach (var c in t.m_Children) if (c.name == parts[i] && c.gameObject.m_ActiveSelf) { next = c; break; }
                    t = next;
                }
                if (t != null) return t.gameObject;
            }
            if (rootOnly) return null;
            foreach (var c in go.m_Transform.m_Children.ToArray())
            {
                var hit = FindIn(c.gameObject, parts, false);
                if (hit != null) return hit;
            }
            return null;
        }
    }
}
