// Host example standing in for Sollavex and its native host library EltadorSollavexPluginHost{year}: loads the host
// stand-in (EltadorSollavexPluginHost2025.dll beside it), fills its document (a document, a layer, two materials, a saved
// view, a stored embedded data value), shows its main window, constructs the plug-in's EltadorSollavexPlugin(pluginEntryFile) on its UI thread as the host does, tells it the
// document is open, lists the tools and their modes through the callbacks the plug-in registered, executes the tool or
// mode whose universal name or title (or <tool>:<mode index>) is given on the command line, runs the host's main loop
// (window messages and pending updates), sends one scene change block and shuts down. A Windows program: on Linux it
// runs under Wine. --close-windows acts as the user, closing each window that shows.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Threading;

int exitCode = 3;
// Sollavex's UI thread (a single-threaded apartment): the plug-in takes its dispatcher and opens its windows there.
var uiThread = new Thread(() => exitCode = Run(args));
uiThread.SetApartmentState(ApartmentState.STA);
uiThread.Start();
uiThread.Join();
return exitCode;

static int Run(string[] args)
{
    // --close-windows: the user's hand, closing each window of this process as it shows (after printing its title).
    bool closeWindows = Array.IndexOf(args, "--close-windows") >= 0;
    args = Array.FindAll(args, a => a != "--close-windows");
    string toolName = args.Length > 0 ? args[0] : "";
    string pluginPath = args.Length > 1 ? args[1] : FindPlugin();
    string hostPath = Path.Combine(AppContext.BaseDirectory, "EltadorSollavexPluginHost2025.dll");

    var host = new Host(hostPath);
    host.Fill();

    // Sollavex's main window, open before the host loads the plug-in: the process's main window, which the plug-in
    // hands its windows as their owner.
    var mainWindow = new System.Windows.Window { Title = "Sollavex" };
    mainWindow.Show();

    // The host's part: load the plug-in (its dependencies as its deps.json names them) and construct its entry object with
    // the host library's path, which the plug-in binds IHostApi to.
    var resolver = new AssemblyDependencyResolver(pluginPath);
    AssemblyLoadContext.Default.Resolving += (context, name) =>
        resolver.ResolveAssemblyToPath(name) is { } path ? context.LoadFromAssemblyPath(path) : null;
    object plugin;
    try
    {
        var pluginType = AssemblyLoadContext.Default.LoadFromAssemblyPath(pluginPath)
            .GetType("Eltador.Sollavex.Plugin.EltadorSollavexPlugin", throwOnError: true)!;
        plugin = Activator.CreateInstance(pluginType, hostPath)!;
    }
    catch (Exception ex)
    {
        var inner = ex is System.Reflection.TargetInvocationException { InnerException: { } e } ? e : ex;
        Console.WriteLine($"EltadorSollavexPlugin failed to start: {inner.GetType().Name}: {inner.Message}");
        Console.WriteLine(inner.StackTrace?.Trim().Split('\n')[0].Trim());
        return 3;
    }
    Console.WriteLine("EltadorSollavexPlugin started");
    Windows.Watch(closeWindows, new System.Windows.Interop.WindowInteropHelper(mainWindow).Handle);

    // The host's document is open and active: the plug-in learns of it by the document event.
    host.RaiseDocumentEvent(3);
    Console.WriteLine($"Document opened: {host.DocumentReads()}");

    // The toolbar's part: ask the plug-in for its tools and modes through the registered callbacks.
    bool executed = false;
    Guid? executedModes = null;
    foreach (var toolId in host.GetToolIds())
    {
        string[] tool = host.DescribeTool(toolId).Split('|');
        Console.WriteLine($"Tool {toolId}: {tool[0]} \"{tool[1]}\" modes={tool[2]}");
        if (Matches(toolName, tool[0], tool[1]))
        {
            Console.WriteLine($"Execute tool {tool[0]}");
            host.ExecuteTool(toolId);
            executed = true;
        }

        if (tool[2] == "0")
        {
            continue;
        }

        string[] modes = host.DescribeToolModes(toolId).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < modes.Length; i++)
        {
            string[] mode = modes[i].Split('|');
            Console.WriteLine($"  Mode {i}: index={mode[0]} type={mode[1]} \"{mode[2]}\" enabled={mode[3]} checked={mode[4]}");
            // A mode by its title or as <tool>:<index> (a drop-down mode has no title).
            if (Matches(toolName, mode[2], $"{tool[0]}:{i}"))
            {
                executedModes = toolId;
                Console.WriteLine($"Execute mode \"{mode[2]}\" of {tool[0]}");
                host.ExecuteToolMode(toolId, (nuint)i);
                executed = true;
            }
        }
    }

    if (!executed && toolName.Length > 0)
    {
        Console.WriteLine($"No tool or mode named {toolName}");
    }

    // The host's main loop: window messages and pending updates (the plug-in's queued dispatcher runs on them), for a
    // second and on while the plug-in's windows keep showing (until none has shown for four seconds, at most a minute);
    // then one change block of the document's objects to any render queue the plug-in registered.
    long loopStart = Environment.TickCount64;
    while (Environment.TickCount64 - loopStart < 1000
        || (Environment.TickCount64 - Windows.LastShown < 4000 && Environment.TickCount64 - loopStart < 60000))
    {
        host.RaiseAfterPendingUpdates();
        host.PumpMessages(50);
    }

    // The toolbar after the mode ran: the modes' state as the plug-in now gives it.
    if (executedModes is { } modesTool)
    {
        foreach (string line in host.DescribeToolModes(modesTool).Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] mode = line.Split('|');
            Console.WriteLine($"  Mode now: index={mode[0]} \"{mode[2]}\" enabled={mode[3]} checked={mode[4]}");
        }
    }

    Console.WriteLine($"Scene sent to {host.SendScene(3)} render queue(s)");
    string message = host.LastMessage();
    if (message.Length > 0)
    {
        Console.WriteLine($"Last message box: {message}");
    }

    host.RaiseApplicationShutdown();
    mainWindow.Close();
    GC.KeepAlive(plugin);
    Console.WriteLine("Shut down");
    return executed || toolName.Length == 0 ? 0 : 1;
}

static bool Matches(string wanted, string name, string? title) =>
    wanted.Length > 0 && (string.Equals(wanted, name, StringComparison.OrdinalIgnoreCase)
        || string.Equals(wanted, title, StringComparison.OrdinalIgnoreCase));

// The plug-in as installed beside the host (laid out by the csproj): ../Bin64/Eltador.Sollavex.Plugin.dll.
static string FindPlugin() => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../Bin64/Eltador.Sollavex.Plugin.dll"));

/// <summary>The host's side of the native stand-in: its StandIn_* exports, bound from the same module the plug-in loads.</summary>
internal sealed unsafe class Host(string modulePath)
{
    private readonly nint _module = NativeLibrary.Load(modulePath);

    private nint Export(string name) => NativeLibrary.GetExport(_module, name);

    private static string Text(nint utf8) => Marshal.PtrToStringUTF8(utf8) ?? "";

    public void Fill()
    {
        ((delegate* unmanaged<int, int, int, void>)Export("StandIn_SetVersions"))(2025, 30, 30);
        ((delegate* unmanaged<int, int, nint, void>)Export("StandIn_AddDocument"))(1, 1, Marshal.StringToCoTaskMemUTF8("/tmp/House.vwx"));
        ((delegate* unmanaged<int, int, int, double, void>)Export("StandIn_AddLayer"))(0, 1, 0, 0.0);
        var addMaterial = (delegate* unmanaged<int, nint, double, double, double, void>)Export("StandIn_AddMaterial");
        addMaterial(1, Marshal.StringToCoTaskMemUTF8("Brick"), 0.6, 0.3, 0.2);
        addMaterial(2, Marshal.StringToCoTaskMemUTF8("Glass"), 0.8, 0.9, 1.0);
        ((delegate* unmanaged<nint, void>)Export("StandIn_AddView"))(Marshal.StringToCoTaskMemUTF8("Front"));
        // What an earlier session stored in the document under the Eltador views tag ('EsnV').
        ((delegate* unmanaged<uint, nint, void>)Export("StandIn_AddEmbeddedData"))(0x456E7356, Marshal.StringToCoTaskMemUTF8("{}"));
    }

    /// <summary>What the plug-in read of the document so far: the view list, and the stored values of embedded data.</summary>
    public string DocumentReads() =>
        $"view list read {((delegate* unmanaged<int>)Export("StandIn_GetViewListReads"))()} time(s), " +
        $"embedded data values read {((delegate* unmanaged<int>)Export("StandIn_GetEmbeddedDataReads"))()}";

    public Guid[] GetToolIds()
    {
        var getToolIds = (delegate* unmanaged<Guid*, int, int>)Export("StandIn_GetToolIds");
        var ids = new Guid[64];
        fixed (Guid* p = ids)
        {
            int count = getToolIds(p, ids.Length);
            return ids[..Math.Min(count, ids.Length)];
        }
    }

    public string DescribeTool(Guid id) => Text(((delegate* unmanaged<Guid, nint>)Export("StandIn_DescribeTool"))(id));

    public string DescribeToolModes(Guid id) => Text(((delegate* unmanaged<Guid, nint>)Export("StandIn_DescribeToolModes"))(id));

    public void ExecuteTool(Guid id) => ((delegate* unmanaged<Guid, void>)Export("StandIn_ExecuteTool"))(id);

    public void ExecuteToolMode(Guid id, nuint mode) =>
        ((delegate* unmanaged<Guid, nuint, nuint, nuint, void>)Export("StandIn_ExecuteToolMode"))(id, mode, mode, 0);

    public void RaiseDocumentEvent(int documentEvent) => ((delegate* unmanaged<int, void>)Export("StandIn_RaiseDocumentEvent"))(documentEvent);

    public void RaiseAfterPendingUpdates() => ((delegate* unmanaged<void>)Export("StandIn_RaiseAfterPendingUpdates"))();

    public int SendScene(int objectCount) => ((delegate* unmanaged<int, int>)Export("StandIn_SendScene"))(objectCount);

    public string LastMessage() => Text(((delegate* unmanaged<nint>)Export("StandIn_GetLastMessage"))());

    /// <summary>The host's message loop for the given time: the window messages of this thread (the plug-in's dispatcher among them).</summary>
    public void PumpMessages(int milliseconds)
    {
        long end = Environment.TickCount64 + milliseconds;
        var message = stackalloc byte[64];
        do
        {
            while (PeekMessageW(message, 0, 0, 0, 1) != 0)
            {
                TranslateMessage(message);
                DispatchMessageW(message);
            }

            Thread.Sleep(5);
        }
        while (Environment.TickCount64 < end);
    }

    [DllImport("user32.dll")]
    private static extern int PeekMessageW(byte* message, nint window, uint filterMin, uint filterMax, uint remove);

    [DllImport("user32.dll")]
    private static extern int TranslateMessage(byte* message);

    [DllImport("user32.dll")]
    private static extern nint DispatchMessageW(byte* message);

    public void RaiseApplicationShutdown() => ((delegate* unmanaged<void>)Export("StandIn_RaiseApplicationShutdown"))();
}

/// <summary>The windows this process shows (the plug-in's dialogs): their titles and places are printed as they show.</summary>
internal static class Windows
{
    /// <summary>When the last window showed (Environment.TickCount64).</summary>
    public static long LastShown;

    public static void Watch(bool close, nint mainWindow)
    {
        var shown = new System.Collections.Generic.Dictionary<nint, (long At, string Type)>();
        uint process = (uint)Environment.ProcessId;
        var watcher = new Thread(() =>
        {
            while (true)
            {
                EnumWindows((window, _) =>
                {
                    GetWindowThreadProcessId(window, out uint owner);
                    if (owner != process || window == mainWindow || !IsWindowVisible(window))
                    {
                        return true;
                    }

                    if (!shown.TryGetValue(window, out var seen))
                    {
                        // The title, and the WPF window's type where the window is one.
                        var title = new System.Text.StringBuilder(256);
                        GetWindowTextW(window, title, title.Capacity);
                        string type = System.Windows.Interop.HwndSource.FromHwnd(window)?.RootVisual?.GetType().Name ?? "native";
                        GetWindowRect(window, out var place);
                        Console.WriteLine($"Window shown: {title} ({type}) at {place.Left},{place.Top}");
                        shown[window] = (LastShown = Environment.TickCount64, type);
                    }
                    else if (close && seen.At > 0 && Environment.TickCount64 - seen.At > 1000 && IsWindowEnabled(window) && seen.Type != "ProgressWindow")
                    {
                        // A second after it showed, as its close button would; not while a dialog it owns is open, and
                        // not a progress window, which closes itself.
                        PostMessageW(window, 0x0010 /* WM_CLOSE */, 0, 0);
                        shown[window] = (0, seen.Type);
                    }

                    return true;
                }, 0);
                Thread.Sleep(100);
            }
        }) { IsBackground = true };
        watcher.Start();
    }

    [DllImport("user32.dll")]
    private static extern bool IsWindowEnabled(nint window);

    private struct Rect
    {
        public int Left, Top, Right, Bottom;
    }

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(nint window, out Rect place);

    private delegate bool EnumWindowsProc(nint window, nint parameter);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc callback, nint parameter);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(nint window, out uint processId);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(nint window);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowTextW(nint window, System.Text.StringBuilder text, int capacity);

    [DllImport("user32.dll")]
    private static extern bool PostMessageW(nint window, uint message, nint wParam, nint lParam);
}
