/*
 * Identity constants; the crash handler matches dependencies on PLUGIN_GUID and reports
 * PLUGIN_VERSION.
 */
namespace WELLEBEX
{
    public static class PluginInfo
    {
        public const string PLUGIN_GUID = "mods.jalnodor.zuilib";
        public const string PLUGIN_NAME = "WELLEBEX-Lib";
        public const string PLUGIN_VERSION = "0.1.0";
    }
}
