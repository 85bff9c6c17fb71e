// Stands in for SketchUp with the plug-in's native Ruby extension (neither is in any part): starts Ruby from
// Debian's libruby, loads the SketchUp Ruby stand-in, hands the Ruby C API to Eltador.Ruby.RubyApi, starts the
// plug-in (Bootstrapper, the renderer connection, SketchupUiDefinition.CreateToolbar), builds a model and runs a
// toolbar command, or an entry of the context menu on the chair.
using Eltador;
using Eltador.Cad;
using Eltador.IO;
using Eltador.Ruby;
using Eltador.Sketchup.Plugin;
using Eltador.Sketchup.Plugin.Bootstrapping;
using LibRuby;
using Unity;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: SketchupHostExample <toolbar command or context menu entry title>   e.g. \"Start.Title\", \"Commands.ExternalDocument.Title\"");
    return 2;
}

// SketchUp's Ruby runs on SketchUp's main thread; so does everything the plug-in asks of it.
RubyApi.Initialize(LibRubyApi.Start(), Console.WriteLine);
var stub = Path.Combine(AppContext.BaseDirectory, "SketchupRuby", "sketchup.rb");
RubyApi.Do.rb_eval_string($"require '{stub}'");

// The model SketchUp would have open: a few faces, a material, a component and a scene page.
RubyApi.Do.rb_eval_string("""
    Sketchup.instance_variable_set(:@active_model, Sketchup::Model.new('/models/House.skp'))
    model = Sketchup.active_model
    red = model.materials.add('Red')
    red.color = [200, 10, 10]
    model.materials.current = red
    model.entities.add_face([0, 0, 0], [400, 0, 0], [400, 400, 0]).material = red
    model.entities.add_face([0, 0, 0], [400, 400, 0], [0, 400, 0]).material = red
    model.entities.add_face([0, 0, 0], [0, 400, 0], [0, 0, 300])
    chair = model.definitions.add('Chair')
    chair.entities.add_face([0, 0, 0], [20, 0, 0], [0, 20, 0])
    model.entities.add_instance(chair, Geom::Transformation.new([1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 50, 60, 0, 1]))
    model.active_view.camera.set([800, -600, 300], [-0.6, 0.7, -0.3], [0, 0, 1])
    model.pages.add('Front')
    """);

// The plug-in's start.
var container = new UnityContainer();
var log = new ConsoleLogger();
container.RegisterInstance<ILogger>(log);
container.RegisterInstance<ILoggerFactory>(log);
new Bootstrapper().RegisterTypes(container);
// Where the extension is installed: the installer's folder layout, which SketchUp's extension loader knows.
container.RegisterInstance<IApplicationDirectories>(new ExtensionDirectories());
// The renderer connection, started with the plug-in as the other plug-ins start theirs: the consumer starts the
// renderer process (laid out beside this program's output, under Wine where the machine is not Windows) and serves the
// plug-in's ICad to it. A renderer that cannot be started is logged by the consumer; SketchUp and the plug-in keep running.
// What the renderer side tells SketchUp of the licence (it enables the store button and the start).
var license = container.Resolve<SketchupLicense>();
license.LicenseStateChanged += (_, _) => Console.WriteLine(
    $"Licence state: store shown {license.LicenseState.ShowStore}, start available {license.LicenseState.IsFeatureStartEltadorAvailable}");
var consumer = container.Resolve<ICadConsumer>();
var startup = consumer.StartupAsync(container.Resolve<ICad>());
container.Resolve<SketchupUiDefinition>().CreateToolbar();
// SketchUp keeps running its timers while the renderer process starts and connects.
PumpTimers(() => startup.IsCompleted, TimeSpan.FromSeconds(120));

// The host's part of a click on the toolbar button; else of a right click on the chair and a click on the entry.
var command = RubyApi.Do.rb_eval_string($$"""
    toolbar = ObjectSpace.each_object(UI::Toolbar).find { |t| t.name == 'Eltador' }
    toolbar && toolbar.items.compact.find { |c| c.menu_text == {{Quote(args[0])}} } || begin
      model = Sketchup.active_model
      model.selection.add(model.entities.to_a.grep(Sketchup::ComponentInstance))
      UI.context_menu.items.compact.find { |c| c.menu_text == {{Quote(args[0])}} }
    end
    """);
if (command == RubyValue.Nil)
{
    Console.Error.WriteLine($"No toolbar command or context menu entry \"{args[0]}\"; the toolbar holds: " +
        (string)RubyApi.Do.rb_eval_string("ObjectSpace.each_object(UI::Toolbar).find { |t| t.name == 'Eltador' }.items.compact.map(&:menu_text).join(', ')"));
    return 1;
}
RubyApi.Do.rb_funcallv(command, "execute");
// Work that came back from other threads runs on SketchUp's timers, until the renderer side has had time to answer and
// the user closes SketchUp (its standard input ends).
PumpTimers(() => false, TimeSpan.FromSeconds(10));
var closed = Task.Run(() => Console.In.ReadToEnd());
PumpTimers(() => closed.IsCompleted, Timeout.InfiniteTimeSpan);
Console.WriteLine($"Ran \"{args[0]}\"");
// The components the user saved as external documents.
Console.Write((string)RubyApi.Do.rb_eval_string(
    "Sketchup.active_model.definitions.map { |d| (f = d.attribute_dictionary('Eltador.Proxy')&.[]('FileName')) ? \"#{d.name}: external document #{f}\\n\" : '' }.join"));
// SketchUp closes: the renderer process ends with it.
var shutdown = consumer.ShutdownAsync(ConsumerShutdownReason.CadClosed);
PumpTimers(() => shutdown.IsCompleted, TimeSpan.FromSeconds(30));
return 0;

static void PumpTimers(Func<bool> done, TimeSpan limit)
{
    for (var end = limit == Timeout.InfiniteTimeSpan ? DateTime.MaxValue : DateTime.UtcNow + limit; !done() && DateTime.UtcNow < end; Thread.Sleep(50))
    {
        RubyApi.Do.rb_eval_string("UI.fire_timers");
    }
}

static string Quote(string text) => "'" + text.Replace("\\", "\\\\").Replace("'", "\\'") + "'";

/// <summary>The host's log: SketchUp's Ruby console.</summary>
sealed class ConsoleLogger : ILogger, ILoggerFactory
{
    public ILogger CreateLogger(string name) => this;

    public LogLevel GlobalLogLevel { get; set; } = LogLevel.Trace;

    public void Log(LogLevel level, string text) => Console.WriteLine($"[{level}] {text}");

    public IDisposable BeginScope(string textBegin, string textEnd)
    {
        Log(LogLevel.Debug, textBegin);
        return new Scope(() => Log(LogLevel.Debug, textEnd));
    }

    public bool IsEnabled(LogLevel level) => true;

    private sealed class Scope(Action end) : IDisposable
    {
        public void Dispose() => end();
    }
}

/// <summary>The extension's folders: everything beside the host's binaries.</summary>
sealed class ExtensionDirectories : IApplicationDirectories
{
    public string RootPath => AppContext.BaseDirectory;
    public string PathToRendererBinaries => Path.Combine(AppContext.BaseDirectory, "Renderer", "Bin64");
    public string PathToRendererTextures => Path.Combine(AppContext.BaseDirectory, "Renderer", "SystemData", "Textures");
    public string LocalizationBaseDir => AppContext.BaseDirectory;
    public string EltadorStandaloneHostLauncherDir => AppContext.BaseDirectory;
    public string AssetConverterGltfExe => null;
}
