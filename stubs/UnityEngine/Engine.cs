// Stand-in for the Unity engine's native core: object registry, messages, hierarchy changes, destruction, Instantiate, coroutines and the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<Object> objects = new List<Object>();          // every Object not yet compacted away
        internal static readonly List<GameObject> roots = new List<GameObject>();     // live root objects of all scenes, in order
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<(Object obj, double at)> timers = new List<(Object, double)>();
        internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static SceneData activeScene, ddolScene;
        internal static string pendingScene;
        private static int nextHandle;
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        static Engine() { NewScenes(); }

        private static void NewScenes()
        {
            activeScene = new SceneData { name = "", handle = ++nextHandle };
            ddolScene = new SceneData { name = "DontDestroyOnLoad", handle = ++nextHandle };
        }

        internal static void Register(Object o) => objects.Add(o);

        // ---------- components ----------

        internal static void Attach(GameObject go, Component c)
        {
            c.m_GameObject = go;
            if (c is Transform t) { go.m_Transform = t; go.components.Insert(0, t); }
            else go.components.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && go.m_Transform is not RectTransform) ReplaceTransform(go);
                return go.m_Transform;
            }
            // Unity's [RequireComponent]: UI graphics, layout components and canvases live on a RectTransform.
            if (go.m_Transform is not RectTransform && DerivesFrom(type, "UnityEngine.UI.Graphic", "UnityEngine.UI.LayoutGroup",
                    "UnityEngine.UI.LayoutElement", "UnityEngine.UI.ContentSizeFitter", "UnityEngine.Canvas"))
                ReplaceTransform(go);
            if (DerivesFrom(type, "UnityEngine.UI.Graphic") && go.GetComponent<CanvasRenderer>() is null)
                Attach(go, new CanvasRenderer());
            // Any [RequireComponent] on the added type is not read here, so its required
            // components are not added first as Unity adds them; only the UI rules above create a
            // RectTransform or CanvasRenderer.
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(go, c);
            if (c is MonoBehaviour mb) SyncBehaviour(mb);
            return c;
        }

        private static bool DerivesFrom(Type type, params string[] names)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (Array.IndexOf(names, t.FullName) >= 0) return true;
            return false;
        }

        // AddComponent<RectTransform>: the Transform is replaced in place, keeping parent, sibling index and children.
        internal static void ReplaceTransform(GameObject go)
        {
            var old = go.m_Transform;
            var rt = new RectTransform { m_Parent = old.m_Parent, m_Children = old.m_Children };
            foreach (var ch in rt.m_Children) ch.m_Parent = rt;
            if (old.m_Parent is not null) { var l = old.m_Parent.m_Children; l[l.IndexOf(old)] = rt; }
            rt.m_GameObject = go;
            go.m_Transform = rt;
            go.components[0] = rt;
            old.m_Children = new List<Transform>();
            old.m_Parent = null;
            old.destroyed = true;
        }

        internal static bool Collect<T>(GameObject go, bool includeInactive, List<T> list, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy) return false;
            foreach (var c in go.components)
                if (c is T t) { list.Add(t); if (firstOnly) return true; }
            foreach (var ch in go.m_Transform.m_Children)
                if (Collect(ch.gameObject, includeInactive, list, firstOnly)) return true;
            return false;
        }

        internal static List<T> FindLive<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in objects)
            {
                if (o.destroyed || o is not T t) continue;
                var g = o as GameObject ?? (o as Component)?.m_GameObject;
                if (g is not null && (g.sceneData == null || !g.activeInHierarchy)) continue;
                list.Add(t);
            }
            return list;
        }

        // ---------- messages ----------

        private static MethodInfo FindMessage(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            return messages[(type, name)] = m;
        }

        // Invokes a message through MethodInfo.Invoke (so Harmony patches apply); an escaping exception is logged as the engine does.
        internal static object Send(MonoBehaviour mb, string name)
        {
            var m = FindMessage(mb.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(mb, null); }
            catch (Exception ex) { Debug.LogException(ex); return null; }
        }

        private static bool IsLive(GameObject go) => go is not null && !go.destroyed && go.sceneData != null;

        // Brings a behaviour's Awake/OnEnable/OnDisable state in line with its object's activity and enabled flag.
        internal static void SyncBehaviour(MonoBehaviour mb)
        {
            var go = mb.m_GameObject;
            if (mb.destroyed || mb.dying || !IsLive(go)) return;
            if (!mb.awoken && go.activeInHierarchy)
            {
                mb.awoken = true;
                Send(mb, "Awake");
                if (mb.destroyed || mb.dying || !IsLive(go)) return;
            }
            bool active = go.activeInHierarchy;
            bool should = mb.awoken && active && mb.enabled;
            if (should && !mb.onEnableCalled) { mb.onEnableCalled = true; Send(mb, "OnEnable"); }
            else if (!should && mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
            if (!active) StopCoroutines(mb);
        }

        internal static void Sync(GameObject go)
        {
            if (!IsLive(go)) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb) SyncBehaviour(mb);
            foreach (var ch in go.m_Transform.m_Children.ToArray())
                Sync(ch.gameObject);
        }

        // ---------- hierarchy and scenes ----------

        internal static void SetParent(Transform t, Transform p)
        {
            if (ReferenceEquals(t.m_Parent, p) || (p is not null && p.IsChildOf(t))) return;
            var go = t.gameObject;
            if (t.m_Parent is not null) t.m_Parent.m_Children.Remove(t);
            else roots.Remove(go);
            t.m_Parent = p;
            if (p is not null)
            {
                p.m_Children.Add(t);
                SetScene(go, p.gameObject.sceneData);
            }
            else if (go.sceneData != null) roots.Add(go);
            // Only activity is resynced after the move; Unity also sends OnTransformParentChanged
            // to the moved object and OnTransformChildrenChanged to the parents, which this method
            // does not.
            Sync(go);
        }

        internal static void SetScene(GameObject go, SceneData scene)
        {
            go.sceneData = scene;
            foreach (var ch in go.m_Transform.m_Children) SetScene(ch.gameObject, scene);
        }

        internal static List<GameObject> SceneRoots(SceneData scene) => roots.FindAll(r => r.sceneData == scene);

        internal static void SetRootIndex(GameObject go, int index)
        {
            if (go.sceneData == null) return;
            var same = SceneRoots(go.sceneData);
            same.Remove(go);
            roots.Remove(go);
            index = Math.Clamp(index, 0, same.Count);
            if (index < same.Count) roots.Insert(roots.IndexOf(same[index]), go);
            else if (same.Count > 0) roots.Insert(roots.IndexOf(same[same.Count - 1]) + 1, go);
            else roots.Add(go);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go is null || go.sceneData == null || go.sceneData == ddolScene) return;
            if (go.m_Transform.m_Parent is not null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            SetScene(go, ddolScene);
            roots.Remove(go);
            roots.Add(go);
        }

        internal static void MakePrefab(GameObject root)
        {
            var t = root.m_Transform;
            if (t.m_Parent is not null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
            else roots.Remove(root);
            SetScene(root, null);
        }

        private static void LoadSceneNow(string name)
        {
            foreach (var go in roots.ToArray())
                if (go.sceneData != ddolScene) DestroyNow(go);
            activeScene.loaded = false;
            activeScene = new SceneData { name = name, handle = ++nextHandle };
            try { sceneBuilders[name](); }
            catch (Exception ex) { Debug.LogException(ex); }
            SceneManager.RaiseLoaded(new Scene(activeScene));
        }

        // ---------- destruction ----------

        internal static void DestroyDeferred(Object obj, float t)
        {
            if (obj is null) return;
            if (t > 0f) timers.Add((obj, Time.scaled + t));
            else if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed || obj.dying) return;
            switch (obj)
            {
                case GameObject go: DestroyTree(go); break;
                // Unity logs an error when asked to destroy a Transform; this stub ignores the
                // call without a message.
                case Transform: break; // the engine refuses to destroy a Transform
                case Component c: DestroyComponent(c); break;
                default: obj.destroyed = true; break;
            }
        }

        private static void Gather(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var ch in go.m_Transform.m_Children) Gather(ch.gameObject, all);
        }

        // OnDisable on the enabled ones, then OnDestroy on those that had Awake, then the objects are gone.
        private static void DestroyTree(GameObject root)
        {
            var all = new List<GameObject>();
            Gather(root, all);
            foreach (var g in all) { g.dying = true; foreach (var c in g.components) c.dying = true; }
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour mb && mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy");
            var t = root.m_Transform;
            if (t.m_Parent is not null) t.m_Parent.m_Children.Remove(t);
            else roots.Remove(root);
            foreach (var g in all)
            {
                g.destroyed = true;
                foreach (var c in g.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour mb) StopCoroutines(mb);
                }
            }
        }

        private static void DestroyComponent(Component c)
        {
            c.dying = true;
            if (c is MonoBehaviour mb)
            {
                if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
                if (mb.awoken) Send(mb, "OnDestroy");
                StopCoroutines(mb);
            }
            c.destroyed = true;
            c.m_GameObject.components.Remove(c);
        }

        // ---------- Instantiate ----------

        internal static Object Clone(Object original, Transform parent)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcRoot = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcRoot is null)
            {
                var copy = original.ShallowCopy();
                copy.destroyed = copy.dying = false;
                Register(copy);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(srcRoot, map);
            // Fields are copied by reflection with no serialization callbacks, whereas Unity's
            // Instantiate serializes the source and deserializes the copy, calling
            // OnBeforeSerialize and OnAfterDeserialize on components that implement
            // ISerializationCallbackReceiver.
            foreach (var kv in map)
                if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map, 0);
            root.name = srcRoot.name + "(Clone)";
            var scene = parent is not null ? parent.gameObject.sceneData : activeScene;
            SetScene(root, scene);
            if (parent is not null) { root.m_Transform.m_Parent = parent; parent.m_Children.Add(root.m_Transform); }
            else if (scene != null) roots.Add(root);
            Sync(root);
            return map[original];
        }

        // The copy's objects and components, built outside the world (no messages until it is placed).
        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var t = src.m_Transform is RectTransform ? new RectTransform() : new Transform();
            var g = new GameObject(src.name, null, t) { m_ActiveSelf = src.m_ActiveSelf };
            map[src] = g;
            map[src.m_Transform] = t;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(g, cc);
                map[c] = cc;
            }
            foreach (var ch in src.m_Transform.m_Children)
            {
                var cg = CloneTree(ch.gameObject, map);
                cg.m_Transform.m_Parent = t;
                t.m_Children.Add(cg.m_Transform);
            }
            return g;
        }

        // Engine-assembly types: every field not [NonSerialized]. Other assemblies: Unity's rule (public, or [SerializeField]
        // non-public, of a type Unity serializes; not readonly).
        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !UnitySerializes(f.FieldType)))
                        continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                }
            }
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v is null) return null;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            var type = v.GetType();
            if (type.IsValueType || v is string) return v;
            // An event field gets a freshly constructed event instead of a copy, whereas Unity's
            // Instantiate carries over the persistent listeners set up in the Inspector.
            if (DerivesFrom(type, "UnityEngine.Events.UnityEventBase")) return Activator.CreateInstance(type, true);
            if (v is Array arr)
            {
                var na = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), map, depth), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, depth));
                return nl;
            }
            if (depth < 10 && IsSerializableClass(type))
            {
                var n = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return v;
        }

        // Copied by value as Unity serializes them: the engine's own plain classes (RectOffset, OptionData) and [Serializable] ones.
        private static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System")
            && (t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false));

        private static bool UnitySerializes(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && UnitySerializes(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return UnitySerializes(t.GetGenericArguments()[0]);
            if (t.Assembly == typeof(Object).Assembly) return true;
            if ((t.Namespace ?? "").StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract;
        }

        // ---------- coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) return null;
            var go = mb.m_GameObject;
            if (!IsLive(go) || !go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in coroutines) if (ReferenceEquals(co.owner, mb)) co.done = true;
        }

        // Runs the coroutine until it yields something to wait for (a yielded IEnumerator is run first) or ends.
        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0) { co.done = true; return; }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { co.done = true; Debug.LogException(ex); return; }
                if (co.done) return;
                if (!moved) { co.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator e) { co.stack.Push(e); continue; }
                co.wait = y;
                co.yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) co.resumeAt = Time.scaled + w.seconds;
                return;
            }
        }

        private static void ResumeCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                var go = co.owner.m_GameObject;
                if (co.owner.destroyed || !IsLive(go) || !go.activeInHierarchy) { co.done = true; continue; }
                if (co.yieldFrame >= Time.frameCount) continue;
                if (co.wait is WaitForSeconds && Time.scaled < co.resumeAt - 1e-6) continue;
                if (co.wait is Coroutine other && !other.done) continue;
                Advance(co);
            }
        }

        // ---------- the frame ----------

        internal static void Step()
        {
            FlushDestroys(); // Destroy called by a command between frames takes effect before this frame's Start
            Time.Advance();
            Input.BeginFrame();
            var snap = behaviours.ToArray();
            foreach (var mb in snap)
            {
                if (mb.started || !mb.awoken || mb.destroyed || !IsLive(mb.m_GameObject) || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                if (Send(mb, "Start") is IEnumerator e) StartCoroutine(mb, e);
            }
            // Only Start and Update are sent each frame; Unity also calls FixedUpdate and
            // LateUpdate, which this stub's frame never sends.
            foreach (var mb in snap)
                if (mb.started && !mb.destroyed && IsLive(mb.m_GameObject) && mb.isActiveAndEnabled) Send(mb, "Update");
            ResumeCoroutines();
            foreach (var tm in timers.ToArray())
                if (Time.scaled >= tm.at - 1e-6) { timers.Remove(tm); DestroyDeferred(tm.obj, 0f); }
            FlushDestroys();
            if (pendingScene != null)
            {
                var name = pendingScene;
                pendingScene = null;
                LoadSceneNow(name);
            }
            Input.down.Clear();
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        private static void FlushDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        internal static void Reset()
        {
            pendingScene = null;
            foreach (var go in roots.ToArray()) DestroyNow(go);
            foreach (var o in objects.ToArray())
                if (o is GameObject g && g.m_Transform.m_Parent is null) DestroyNow(g);
            foreach (var o in objects) o.destroyed = true;
            objects.Clear();
            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            timers.Clear();
            sceneBuilders.Clear();
            NewScenes();
            Time.Reset();
            Input.pending.Clear();
            Input.down.Clear();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
