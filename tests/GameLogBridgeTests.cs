using BepInEx.Logging;
using Candide;
using CandideCreator.Shared.Helpers;
using Riptide.Utils;
using System;
using System.IO;
using System.Linq;
using Xunit;
#if NETFRAMEWORK
using System.Windows.Forms;
#else
using Microsoft.Xna.Framework.Input;
#endif

namespace GameLogBridge.Tests;

public sealed class GameLogBridgeTests
{
    private const string LogPath = "BepInEx/LogOutput.log";
    private static readonly DiskLogListener Listener = new(LogPath);

    static GameLogBridgeTests()
    {
        Logger.Listeners.Add(Listener);
        new GameLogBridge().Load();
    }

    /// <summary>
    /// The log lines that hold the text. Without a flush, only what is already on disk is read.
    /// </summary>
    private static string[] Lines(string text, bool flush = true)
    {
        if (flush) Listener.LogWriter.Flush();
        using var reader = new StreamReader(new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return reader.ReadToEnd().Split('\n').Where(line => line.Contains(text)).ToArray();
    }

    [Fact]
    public void LoadWritesTheBannerAndTheSetting()
    {
        Assert.Single(Lines("[Info:Game Log Bridge] Game Log Bridge initialized."));
        Assert.Contains("Enabled = True", File.ReadAllText("BepInEx/config/IxtaVex.Romestead.GameLogBridge.cfg"));
    }

    [Fact]
    public void CrashSeenByBothHandlersIsOneFlushedError()
    {
        var error = new InvalidOperationException("World file is corrupt");
        Program.Game_UnhandledExceptionHandler(error);
        Program.App_DispatcherUnhandledException(null, new UnhandledExceptionEventArgs(error, true));
        Assert.Equal(new[] { "[Error:Game] System.InvalidOperationException: World file is corrupt" }, Lines("World file", false));
    }

    [Fact]
    public void DebugTextIsInfo()
    {
        DebugHelper.PrintAndConsole("Loading world");
        Assert.Single(Lines("[Info:Game] Loading world"));
    }

    [Fact]
    public void RiptideKeepsItsLevelAndName()
    {
        foreach (LogType type in Enum.GetValues(typeof(LogType))) RiptideLogger.Log(type, $"{type} ping");
        RiptideLogger.Log(LogType.Error, "SERVER", "Client 3 timed out");
        foreach (LogType type in Enum.GetValues(typeof(LogType))) Assert.Single(Lines($"[{type}:Game] {type} ping"));
        Assert.Single(Lines("[Error:Game] [SERVER] Client 3 timed out"));
    }

    [Fact]
    public void MessageBoxIsCaptionAndText()
    {
#if NETFRAMEWORK
        // With no display, Mono's MessageBox throws after the patch has run, so no window opens.
        Environment.SetEnvironmentVariable("DISPLAY", null);
        foreach (var icon in new[] { MessageBoxIcon.Error, MessageBoxIcon.Warning })
        {
            try { MessageBox.Show("Disk is full", $"{icon} box", MessageBoxButtons.OK, icon); }
            catch (Exception) { }
        }
        Assert.Single(Lines("[Error:Game] Error box: Disk is full"));
        Assert.Single(Lines("[Warning:Game] Warning box: Disk is full"));
#else
        MessageBox.Show("Save failed", "Disk is full", new[] { "OK" });
        Assert.Single(Lines("[Warning:Game] Save failed: Disk is full"));
#endif
    }

    [Fact]
    public void SwitchedOffNothingIsForwarded()
    {
        var enabled = GameLogBridge.Instance.Config.Bind("General", "Enabled", true, "");
        enabled.Value = false;
        DebugHelper.PrintAndConsole("While off");
        enabled.Value = true;
        DebugHelper.PrintAndConsole("While on");
        Assert.Empty(Lines("While off"));
        Assert.Single(Lines("While on"));
    }
}
