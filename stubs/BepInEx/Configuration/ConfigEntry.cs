// Stand-in for BepInEx 5's ConfigEntry<T>: one bound setting's value.
namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        internal ConfigEntry(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
