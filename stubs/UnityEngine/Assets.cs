// Stand-in for the Unity engine's asset and animation types: AudioClip, Material, Animator, RuntimeAnimatorController (stored values).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        private AudioClip() { }

        // Unity's signature: length = lengthSamples / frequency.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };

        // For the game stand-in: a clip of the given length in seconds.
        public static AudioClip Create(string name, float length) => new AudioClip { name = name, length = length };
    }

    public class Material : Object
    {
        internal Material() { }
        public Material(Material source) { name = source?.name ?? ""; }
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer) { }
        public void Update(float deltaTime) { }
    }
}
