// Stand-in for the game (assembly Romestead), which no registry serves. Each line of standard input
// is one thing the game does, fields split by '|'; see the README.
using CandideCreator.Shared.Helpers;
using Riptide.Utils;
using System;
#if NETFRAMEWORK
using System.Windows.Forms;
#else
using Microsoft.Xna.Framework.Input;
#endif

namespace Candide
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += App_DispatcherUnhandledException;
            try
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var fields = line.Split('|');
                    switch (fields[0])
                    {
                        case "debug":
                            DebugHelper.PrintAndConsole(fields[1]);
                            break;
                        case "net" when fields.Length == 3:
                            RiptideLogger.Log((LogType)Enum.Parse(typeof(LogType), fields[1]), fields[2]);
                            break;
                        case "net":
                            RiptideLogger.Log((LogType)Enum.Parse(typeof(LogType), fields[1]), fields[2], fields[3]);
                            break;
                        case "dialog":
#if NETFRAMEWORK
                            MessageBox.Show(fields[2], fields[1], MessageBoxButtons.OK, (MessageBoxIcon)Enum.Parse(typeof(MessageBoxIcon), fields[3]));
#else
                            MessageBox.Show(fields[1], fields[2], new[] { "OK" });
#endif
                            break;
                        case "crash":
                            throw new InvalidOperationException(fields[1]);
                    }
                }
            }
            catch (Exception e)
            {
                // Not handled: the exception leaves Main and ends the process.
                if (!Game_UnhandledExceptionHandler(e)) throw;
            }
        }

        public static bool Game_UnhandledExceptionHandler(Exception e)
        {
            Console.Error.WriteLine($"The game crashed: {e.Message}");
            return false;
        }

        public static void App_DispatcherUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Console.Error.WriteLine("The game is closing.");
        }
    }
}
