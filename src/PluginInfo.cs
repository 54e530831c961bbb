/*
 * Constants identifying the plugin: the GUID, name and version feed the BepInPlugin attribute, and
 * the name and author appear in the startup log.
 */
namespace GameLogBridge
{
    public static class PluginInfo
    {
        /// <summary>
        /// BepInEx identifies the plugin by this GUID, so it must stay stable.
        /// </summary>
        public const string PLUGIN_GUID = "IxtaVex.Romestead.GameLogBridge";
        public const string PLUGIN_NAME = "Game Log Bridge";
        public const string PLUGIN_VERSION = "1.0.0";
        public const string PLUGIN_AUTHOR = "IxtaVex";
        public const string PLUGIN_AUTHOR_URL = "https://profile.example/id/author/";
        public const string THUNDERSTORE_TEAM = "IxtaVex_Romestead";
        public const string THUNDERSTORE_MOD_NAME = "GameLogBridge";
        public const string UPDATE_MANIFEST_URL = "https://updates.example/versions/GameLogBridge.json";
    }
}
