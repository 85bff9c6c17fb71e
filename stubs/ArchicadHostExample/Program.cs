// Host example standing in for ArchiCAD with the Eltador add-on: loads the add-on stand-in
// (libArchicad_Eltador_Wrapper.so), fills its project (two walls, a lamp, a material, a navigator view),
// calls the plug-in's [UnmanagedCallersOnly] InitializePlugin with a PluginEntryArgs, then selects the
// menu item whose title is given on the command line and runs the host's main loop for the seconds given (5 unless
// told), then quits as ArchiCAD does.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Threading;

string itemName = args.Length > 0 ? args[0] : "About";
int seconds = args.Length > 1 ? int.Parse(args[1]) : 5;
string pluginPath = FindPlugin();
string modulePath = Path.Combine(AppContext.BaseDirectory, "libArchicad_Eltador_Wrapper.so");

var addon = new Addon(modulePath);
addon.Fill();

// The add-on's part: load the plug-in (its dependencies as its deps.json names them) and call its entry point with
// the Eltador folder and the module's path.
var resolver = new AssemblyDependencyResolver(pluginPath);
AssemblyLoadContext.Default.Resolving += (context, name) =>
    resolver.ResolveAssemblyToPath(name) is { } path ? context.LoadFromAssemblyPath(path) : null;
var plugin = AssemblyLoadContext.Default.LoadFromAssemblyPath(pluginPath);
var entry = plugin.GetType("Eltador.Archicad.Plugin.EltadorArchicadPlugin", throwOnError: true)!
    .GetMethod("InitializePlugin")!.MethodHandle.GetFunctionPointer();
int result = Addon.CallEntry(entry, Path.GetDirectoryName(pluginPath)!, modulePath);
Console.WriteLine($"InitializePlugin: {result}");
addon.RaisePreferencesChanged();

short menuId = addon.FindMenuItem(itemName);
Console.WriteLine(menuId > 0 ? $"Menu item {itemName}: {menuId}" : $"No menu item named {itemName}");
if (menuId > 0)
{
    addon.SelectMenuItem(menuId);
}

for (var until = DateTime.Now.AddSeconds(seconds); DateTime.Now < until;)
{
    addon.ProcessEvents(20);
}

addon.Quit();
return result == 0 && menuId > 0 ? 0 : 1;

static string FindPlugin()
{
    var baseDirectory = new DirectoryInfo(AppContext.BaseDirectory);
    string configuration = baseDirectory.Parent!.Name;
    return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../Eltador.Archicad.Plugin/bin",
        configuration, "net10.0-windows", "Eltador.Archicad.Plugin.dll"));
}

/// <summary>The host's side of the add-on stand-in: its StandIn_* exports, bound from the same module the plug-in loads.</summary>
internal sealed unsafe class Addon(string modulePath)
{
    private readonly nint _module = NativeLibrary.Load(modulePath);

    private nint Export(string name) => NativeLibrary.GetExport(_module, name);

    public static int CallEntry(nint entry, string rootDir, string modulePath)
    {
        fixed (char* root = rootDir)
        fixed (char* module = modulePath)
        {
            var args = stackalloc nint[2] { (nint)root, (nint)module };
            return ((delegate* unmanaged<nint*, int>)entry)(args);
        }
    }

    public void Fill()
    {
        fixed (char* path = "/tmp/ArchicadHostExample/House.pln") ((delegate* unmanaged<char*, void>)Export("StandIn_SetProjectPath"))(path);
        var addElement = (delegate* unmanaged<char*, double, double, double, double, double, double, int, Guid*, int>)Export("StandIn_AddElement");
        Guid id;
        fixed (char* name = "Wall 1") addElement(name, 0, 0, 0, 4, 0.3, 2.5, 0, &id);
        fixed (char* name = "Wall 2") addElement(name, 0, 0, 0, 0.3, 3, 2.5, 0, &id);
        fixed (char* name = "Lamp") addElement(name, 2, 1.5, 2.4, 2.1, 1.6, 2.5, 1, &id);
        fixed (char* name = "Brick") ((delegate* unmanaged<char*, double, double, double, int>)Export("StandIn_AddMaterial"))(name, 0.7, 0.3, 0.2);
        fixed (char* name = "Garden") ((delegate* unmanaged<char*, int, int>)Export("StandIn_AddView"))(name, 1);
    }

    /// <summary>ArchiCAD sends this once its preferences are read; the plug-in sets its UI up then.</summary>
    public void RaisePreferencesChanged() => ((delegate* unmanaged<int, int>)Export("StandIn_RaiseProjectEvent"))(unchecked((int)0x80000000));

    public short FindMenuItem(string title)
    {
        var text = (delegate* unmanaged<short, int, char*>)Export("StandIn_GetMenuItemText");
        for (short id = 32501; id < 32530; id++)
        {
            var item = text(id, 1);
            if (item != null && new string(item).Contains(title, StringComparison.OrdinalIgnoreCase))
                return id;
        }
        return 0;
    }

    public void SelectMenuItem(short menuId) => ((delegate* unmanaged<short, int, void>)Export("StandIn_SelectMenuItem"))(menuId, 1);

    public void ProcessEvents(int timeoutMs) => ((delegate* unmanaged<int, int>)Export("StandIn_ProcessEvents"))(timeoutMs);

    public void Quit() => ((delegate* unmanaged<void>)Export("StandIn_Quit"))();
}
