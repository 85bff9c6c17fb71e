// Host example standing in for Sollavex and its native host library EltadorSollavexPluginHost{year}: loads the host
// stand-in (libEltadorSollavexPluginHost.so), fills its document (a document, a layer, two materials, a saved view),
// constructs the plug-in's EltadorSollavexPlugin(pluginEntryFile) as the host does, lists the tools and their modes
// through the callbacks the plug-in registered, executes the tool or mode whose universal name or title is given on
// the command line, lets the host's pending updates run, sends one scene change block and shuts down.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

string toolName = args.Length > 0 ? args[0] : "";
string pluginPath = args.Length > 1 ? args[1] : FindPlugin();
string hostPath = Path.Combine(AppContext.BaseDirectory, "libEltadorSollavexPluginHost.so");

var host = new Host(hostPath);
host.Fill();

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

// The toolbar's part: ask the plug-in for its tools and modes through the registered callbacks.
bool executed = false;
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
        Console.WriteLine($"  Mode {i}: index={mode[0]} type={mode[1]} \"{mode[2]}\" enabled={mode[3]}");
        if (Matches(toolName, mode[2], null))
        {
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

// The host's main loop: pending updates (the plug-in's queued dispatcher runs on them) and one change block of the
// document's objects to any render queue the plug-in registered.
for (int i = 0; i < 20; i++)
{
    host.RaiseAfterPendingUpdates();
    System.Threading.Thread.Sleep(50);
}

Console.WriteLine($"Scene sent to {host.SendScene(3)} render queue(s)");
string message = host.LastMessage();
if (message.Length > 0)
{
    Console.WriteLine($"Last message box: {message}");
}

host.RaiseApplicationShutdown();
GC.KeepAlive(plugin);
Console.WriteLine("Shut down");
return executed || toolName.Length == 0 ? 0 : 1;

static bool Matches(string wanted, string name, string? title) =>
    wanted.Length > 0 && (string.Equals(wanted, name, StringComparison.OrdinalIgnoreCase)
        || string.Equals(wanted, title, StringComparison.OrdinalIgnoreCase));

static string FindPlugin()
{
    var baseDirectory = new DirectoryInfo(AppContext.BaseDirectory);
    string configuration = baseDirectory.Parent!.Name;
    return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../014_EltadorSollavexPlugin/bin",
        configuration, "net10.0-windows", "Eltador.Sollavex.Plugin.dll"));
}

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
    }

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

    public void RaiseAfterPendingUpdates() => ((delegate* unmanaged<void>)Export("StandIn_RaiseAfterPendingUpdates"))();

    public int SendScene(int objectCount) => ((delegate* unmanaged<int, int>)Export("StandIn_SendScene"))(objectCount);

    public string LastMessage() => Text(((delegate* unmanaged<nint>)Export("StandIn_GetLastMessage"))());

    public void RaiseApplicationShutdown() => ((delegate* unmanaged<void>)Export("StandIn_RaiseApplicationShutdown"))();
}
