// Plays the loader's part: opens its log, loads the plug-in, then runs the game stand-in.
using BepInEx.Logging;

var listener = new DiskLogListener("BepInEx/LogOutput.log");
Logger.Listeners.Add(listener);
try
{
    new GameLogBridge.GameLogBridge().Load();
    Candide.Program.Main(args);
}
finally { listener.LogWriter.Flush(); }
