// Stand-in for the Riptide networking library (assembly RiptideNetworking), which no registry serves.
using System;

namespace Riptide.Utils
{
    public enum LogType { Debug, Info, Warning, Error }

    public static class RiptideLogger
    {
        public static void Log(LogType type, string message) { Console.WriteLine($"{type}: {message}"); }

        public static void Log(LogType type, string logName, string message) { Console.WriteLine($"{type}: [{logName}] {message}"); }
    }
}
