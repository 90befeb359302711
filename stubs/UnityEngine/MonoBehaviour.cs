// Stand-in for the Unity engine's UnityEngine.MonoBehaviour: message state (Awake/Start/OnEnable) and coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, coroutines start and stop only through IEnumerator or Coroutine, never by
    /// method name.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, onEnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }
}
