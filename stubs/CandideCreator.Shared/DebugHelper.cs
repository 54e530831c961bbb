// Stand-in for the game's shared library (assembly CandideCreator.Shared), which no registry serves.
using System;

namespace CandideCreator.Shared.Helpers
{
    public static class DebugHelper
    {
        public static void PrintAndConsole(string text) { Console.WriteLine(text); }
    }
}
