// Stand-in for the Unity engine's UnityEngine.Object (and the SerializeField attribute): name, "destroyed equals null", Destroy/Instantiate/Find entry points.
using System;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] private string m_Name = "";
        [NonSerialized] internal bool destroyed, dying;

        public Object() { Engine.Register(this); }

        public string name
        {
            get => this is Component c && c.gameObject is not null ? c.gameObject.name : m_Name;
            set { if (this is Component c && c.gameObject is not null) c.gameObject.name = value; else m_Name = value; }
        }

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        public override string ToString() => $"{name} ({GetType().FullName})";
        /// <summary>
        /// Equals only checks if the two references are the same here, so a destroyed object's
        /// Equals(null) is false, while Unity's Equals treats a destroyed object as equal to null,
        /// as its == does.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        // Unity's comparison: a destroyed object equals null while the C# reference stays.
        public static bool operator ==(Object x, Object y)
        {
            if (x is null) return y is null || y.destroyed;
            if (y is null) return x.destroyed;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);

        public static void Destroy(Object obj) => Engine.DestroyDeferred(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.DestroyDeferred(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent);
        /// <summary>
        /// worldPositionStays is ignored, because this stub keeps no positions to adjust.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Engine.Clone(original, parent);

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindLive<T>().ToArray();
        public static T FindObjectOfType<T>() where T : Object { var l = Engine.FindLive<T>(); return l.Count > 0 ? l[0] : null; }
    }

    // Stand-in for UnityEngine.SerializeField: marks a non-public field that Instantiate copies.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
