/*
 * Forwards messages from a fixed set of game and library assemblies into a BepInEx log source
 * named "Game". Start subscribes to assembly loading and sends each already-loaded and
 * later-loaded assembly through Add, which filters by name and queues each matching assembly once.
 * Setup then looks up specific logging, exception-handler and message-box methods, and Patch
 * attaches Observe to each one whose signature matches exactly. Observe turns the intercepted
 * arguments into a level and message for Write, which flushes disk log listeners after errors.
 * Start must run first, since the other methods use the fields it sets.
 */
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace GameLogBridge.Features;

internal static class GameLogs
{
    private static Harmony harmony;
    private static ManualLogSource log;
    private static ConfigEntry<bool> enabled;
    /// <summary>
    /// Guards started, processing, Pending and Seen, which are reached both from Start and from
    /// AssemblyLoad callbacks that may run on other threads.
    /// </summary>
    private static readonly object Sync = new();
    private static readonly Queue<Assembly> Pending = new();
    private static readonly HashSet<Assembly> Seen = new();
    /// <summary>
    /// Records exceptions already logged so that the same exception object reaching both handlers
    /// is written once; the weak keys still let logged exceptions be collected.
    /// </summary>
    private static readonly ConditionalWeakTable<Exception, object> Errors = new();
    private static bool started;
    /// <summary>
    /// True while some thread is draining Pending; other callers only enqueue and leave, so Setup
    /// runs on one thread at a time.
    /// </summary>
    private static bool processing;
    /// <summary>
    /// Per-thread reentrancy flag: if anything Write triggers calls a patched method again, Observe
    /// returns at once instead of recursing.
    /// </summary>
    [ThreadStatic] private static bool writing;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void Start(ConfigEntry<bool> option, Harmony patcher)
    {
        lock (Sync)
        {
            // A second call keeps the first option and Harmony instance and does nothing else.
            if (started) return;
            enabled = option;
            harmony = patcher;
            log = Logger.CreateLogSource("Game");
            started = true;
            // The handler is subscribed before the GetAssemblies snapshot below, so an assembly
            // loading in between can reach Add by both paths; Seen makes the duplicate harmless.
            AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;
        }
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) Add(assembly);
    }

    private static void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args) { Add(args.LoadedAssembly); }

    private static void Add(Assembly assembly)
    {
        try
        {
            // Only these five names pass, and each needs a matching case in Setup.
            switch (assembly.GetName().Name)
            {
                case "Romestead":
                case "CandideCreator.Shared":
                case "RiptideNetworking":
                case "MonoGame.Framework":
                case "System.Windows.Forms":
                    break;
                default:
                    return;
            }
            lock (Sync)
            {
                // Duplicate loads, and the overlap between the event and the initial scan, stop
                // here.
                if (!Seen.Add(assembly)) return;
                Pending.Enqueue(assembly);
                // Another thread is already draining and will pick this assembly up, because its
                // empty check and its reset of processing happen under the same lock.
                if (processing) return;
                processing = true;
            }
            for (;;)
            {
                Assembly next;
                lock (Sync)
                {
                    if (Pending.Count == 0)
                    {
                        processing = false;
                        return;
                    }
                    next = Pending.Dequeue();
                }
                // A failure in one assembly's setup is swallowed, so the loop keeps draining and
                // processing is still reset when the queue empties.
                try { Setup(next); }
                catch (Exception) { }
            }
        }
        catch (Exception) { }
    }

    private static void Setup(Assembly assembly)
    {
        switch (assembly.GetName().Name)
        {
            case "Romestead":
                var program = assembly.GetType("Candide.Program", false);
                Patch(program, "Game_UnhandledExceptionHandler", typeof(bool), typeof(Exception));
                Patch(program, "App_DispatcherUnhandledException", typeof(void), typeof(object), typeof(UnhandledExceptionEventArgs));
                break;
            case "CandideCreator.Shared":
                Patch(assembly.GetType("CandideCreator.Shared.Helpers.DebugHelper", false), "PrintAndConsole", typeof(void), typeof(string));
                break;
            case "RiptideNetworking":
                var logger = assembly.GetType("Riptide.Utils.RiptideLogger", false);
                var type = assembly.GetType("Riptide.Utils.LogType", false);
                // The enum type is needed to build the exact parameter lists of both Log
                // overloads.
                if (type == null || !type.IsEnum) break;
                Patch(logger, "Log", typeof(void), type, typeof(string));
                Patch(logger, "Log", typeof(void), type, typeof(string), typeof(string));
                break;
            case "MonoGame.Framework":
                Patch(assembly.GetType("Microsoft.Xna.Framework.Input.MessageBox", false), "Show", typeof(System.Threading.Tasks.Task<int?>), typeof(string), typeof(string), typeof(IEnumerable<string>));
                break;
            case "System.Windows.Forms":
                var buttons = assembly.GetType("System.Windows.Forms.MessageBoxButtons", false);
                var icon = assembly.GetType("System.Windows.Forms.MessageBoxIcon", false);
                var result = assembly.GetType("System.Windows.Forms.DialogResult", false);
                // All three enums must resolve, since they form the return type and parameter
                // types of the Show overload being patched.
                if (buttons?.IsEnum != true || icon?.IsEnum != true || result?.IsEnum != true) break;
                Patch(assembly.GetType("System.Windows.Forms.MessageBox", false), "Show", result, typeof(string), typeof(string), buttons, icon);
                break;
        }
    }

    private static void Patch(Type type, string name, Type result, params Type[] args)
    {
        try
        {
            // args selects the overload, and DeclaredOnly skips inherited static methods.
            var method = type?.GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
            // Methods with no IL body, open generic methods and methods whose return type differs
            // are left unpatched.
            if (method == null || method.ReturnType != result || method.ContainsGenericParameters || method.GetMethodBody() == null) return;
            var parameters = method.GetParameters();
            // Each parameter type must match exactly, not merely be accepted by the binder.
            for (int i = 0; i < args.Length; i++) if (parameters[i].ParameterType != args[i]) return;
            var observer = typeof(GameLogs).GetMethod(nameof(Observe), BindingFlags.Static | BindingFlags.NonPublic);
            // Observe is registered as a prefix; it returns void, so the original method still
            // runs after it.
            harmony.Patch(method, new HarmonyMethod(observer));
        }
        catch (Exception) { }
    }

    private static void Observe(MethodBase __originalMethod, object[] __args)
    {
        // Also returns when no option was set or the option is off; the option is read on every
        // call, so toggling the setting takes effect without repatching.
        if (writing || enabled?.Value != true) return;
        writing = true;
        try
        {
            switch (__originalMethod.DeclaringType.FullName)
            {
                case "Candide.Program":
                    // Game_UnhandledExceptionHandler passes the exception first, while the
                    // dispatcher handler carries it in the second argument's ExceptionObject.
                    var error = __args[0] as Exception;
                    if (__originalMethod.Name == "App_DispatcherUnhandledException")
                        error = (__args[1] as UnhandledExceptionEventArgs)?.ExceptionObject as Exception;
                    if (error == null) return;
                    // The lookup and the Add are locked together, so two threads cannot both miss
                    // and then log the same exception.
                    lock (Errors)
                    {
                        if (Errors.TryGetValue(error, out _)) return;
                        Errors.Add(error, new object());
                    }
                    Write(LogLevel.Error, error.ToString());
                    break;
                case "CandideCreator.Shared.Helpers.DebugHelper":
                    Write(LogLevel.Info, (string)__args[0]);
                    break;
                case "Riptide.Utils.RiptideLogger":
                    // Level names other than these three map to Info.
                    var level = __args[0].ToString() switch
                    {
                        "Debug" => LogLevel.Debug,
                        "Warning" => LogLevel.Warning,
                        "Error" => LogLevel.Error,
                        _ => LogLevel.Info
                    };
                    // The three-argument overload shows its second argument as a bracketed prefix:
                    // (Warning, "Server", "timeout") becomes "[Server] timeout".
                    var message = __args.Length == 3 ? $"[{__args[1]}] {__args[2]}" : (string)__args[1];
                    Write(level, message);
                    break;
                case "Microsoft.Xna.Framework.Input.MessageBox":
                    // The first string, a colon, then the second: ("Error", "Save failed") gives
                    // "Error: Save failed".
                    Write(LogLevel.Warning, $"{__args[0]}: {__args[1]}");
                    break;
                case "System.Windows.Forms.MessageBox":
                    // The icon's enum name picks the level, and the output puts the second string
                    // before the first.
                    var icon = __args[3].ToString();
                    Write(icon is "Hand" or "Error" or "Stop" ? LogLevel.Error : LogLevel.Warning, $"{__args[1]}: {__args[0]}");
                    break;
            }
        }
        catch (Exception) { }
        finally { writing = false; }
    }

    private static void Write(LogLevel level, string message)
    {
        log.Log(level, message);
        // Only errors force a flush, so their text reaches the disk log files immediately.
        if (level != LogLevel.Error) return;
        foreach (var listener in Logger.Listeners)
            if (listener is DiskLogListener writer) writer.LogWriter?.Flush();
    }
}
