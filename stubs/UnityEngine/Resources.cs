// Stand-in for the Unity engine's UnityEngine.Resources: FindObjectsOfTypeAll over every live, inactive and prefab object and asset.
namespace UnityEngine
{
    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new System.Collections.Generic.List<T>();
            foreach (var o in Engine.objects) if (o is T t && !o.destroyed) list.Add(t);
            return list.ToArray();
        }
    }
}
