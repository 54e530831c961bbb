/*
 * Plugin entry point that stores itself and its log source in static properties and writes a
 * startup banner. It then binds the General/Enabled setting, which defaults to true, and passes it
 * with the plugin's Harmony instance to GameLogs.Start. Any exception during startup is logged as
 * an error instead of escaping Load.
 */
using BepInEx;
using BepInEx.NET.Common;
using GameLogBridge.Features;
using BepInEx.Logging;
using System;

namespace GameLogBridge
{
    [BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
    public sealed class GameLogBridge : BasePlugin
    {
        /// <summary>
        /// Set in Load, so it is null before the plugin loads.
        /// </summary>
        internal static ManualLogSource Logger { get; private set; }
        public static GameLogBridge Instance { get; private set; }

        public override void Load()
        {
            Instance = this;
            Logger = Log;
            try
            {
                Log.LogInfo("=============================================");
                Log.LogInfo($"{PluginInfo.PLUGIN_NAME} initializing...");
                Log.LogInfo($"Author: {PluginInfo.PLUGIN_AUTHOR}({PluginInfo.PLUGIN_AUTHOR_URL})");
                // The bound entry object itself is passed, so changing the setting later switches
                // forwarding on or off while the game runs.
                GameLogs.Start(
                    Config.Bind("General", "Enabled", true, "Forward supported game logs, exception details and error dialog text to BepInEx."),
                    HarmonyInstance);
                Log.LogInfo($"{PluginInfo.PLUGIN_NAME} initialized.");
                Log.LogInfo("=============================================");
            }
            catch (Exception e) { Log.LogError($"{PluginInfo.PLUGIN_NAME} initialization error: {e}"); }
        }
    }
}
