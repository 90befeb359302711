// Stand-in for the game's StaticInstance<T>: a MonoBehaviour singleton base; each subclass sets Instance in its Awake.
using UnityEngine;

public class StaticInstance<T> : MonoBehaviour where T : StaticInstance<T>
{
    public static T Instance { get; protected set; }

    private void OnDestroy()
    {
        if (ReferenceEquals(Instance, this)) Instance = null;
    }
}
