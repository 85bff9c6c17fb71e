using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Eltador.RendererApi;
using Eltador.RendererApi.DataModel;
using GlmSharp;
using Xunit;

namespace Eltador.RendererApi.Tests;

public class RendererApiTests
{
    private sealed class ListLogger : IRendererLogger
    {
        public List<string> Lines { get; } = new();
        public void Log(RendererLogLevel level, string text) => Lines.Add($"{level}: {text}");
        public IDisposable BeginScope(string textBegin, string textEnd) => new Scope();
        private sealed class Scope : IDisposable { public void Dispose() { } }
    }

    // Read-back entry points of the native stand-in (stubs/EltadorRenderer).
    [DllImport("Eltador.Renderer")] private static extern int StandIn_GetSceneCount(nint renderer);
    [DllImport("Eltador.Renderer")] private static extern int StandIn_GetScene(nint renderer, int index, out int id, StringBuilder name, int nameSize, float[] cameraPosition);
    [DllImport("Eltador.Renderer")] private static extern int StandIn_GetModel(nint renderer, uint id, out ulong vertices, out ulong indices);
    [DllImport("Eltador.Renderer")] private static extern int StandIn_GetInstance(nint renderer, uint model, uint instance, float[] translation);
    [DllImport("Eltador.Renderer")] private static extern int StandIn_GetMaterialDiffuseFile(nint renderer, uint id, StringBuilder file, int fileSize);

    private static EltadorInstance CreateInstance(ListLogger logger, string libraryDirectory, IEltadorApiNative? api = null)
    {
        var instance = new EltadorInstance(api ?? EltadorNativeApi.DefaultInterface, logger);
        instance.OnLibraryUsageChanged += (_, args) =>
        {
            if (args.IsUsed)
                args.FilePath = Path.Combine(libraryDirectory, "libEltador.Renderer.so");
        };
        return instance;
    }

    [Fact]
    public void Instance_starts_on_the_renderer_and_sends_a_scene_to_it()
    {
        var logger = new ListLogger();
        var instance = CreateInstance(logger, AppContext.BaseDirectory);

        Assert.True(instance.Start(new StartupParameters()));
        Assert.True(instance.IsRunning);

        var model = new ModelData();
        model.Vertices.AddRange(new[] { vec3.Zero, vec3.UnitX, vec3.UnitY });
        model.Normals.AddRange(new[] { vec3.UnitZ, vec3.UnitZ, vec3.UnitZ });
        var triangle = new IndexCollector(7);
        triangle.Indices.AddRange(new[] { 0, 1, 2 });
        model.IndexCollectors.Add(triangle);

        var texture = TextureParams.Default;
        texture.DiffuseTexture.File = "textures/brick.png";
        var camera = new EltadorAPI.CameraParams { Position = new vec3(1, 2, 3) };

        using (var scope = instance.BeginApiScope())
        {
            Assert.True(scope.TryGetWorldApi(out var world));
            Assert.Equal(EltadorResult.OK, world.BeginUpdateWorld());
            Assert.Equal(EltadorResult.OK, world.AddMaterial(7, new MaterialParameter(), texture));
            Assert.Equal(EltadorResult.OK, world.CreateModelFromGeometry(1, model));
            Assert.Equal(EltadorResult.OK, world.AddModelInstance(1, 10, ModelInstanceParams.FromMatrix(mat4.Translate(4, 5, 6))));
            Assert.Equal(EltadorResult.OK, world.EndUpdateWorld());

            Assert.True(scope.TryGetSceneApi(out var scenes));
            Assert.Equal(EltadorResult.OK, scenes.AddScene(3, "Entrance", new SceneParams { Camera = camera }));
        }

        nint renderer = instance.Instance;
        var file = new StringBuilder(256);
        Assert.Equal(0, StandIn_GetMaterialDiffuseFile(renderer, 7, file, file.Capacity));
        Assert.Equal("textures/brick.png", file.ToString());
        Assert.Equal(0, StandIn_GetModel(renderer, 1, out var vertices, out var indices));
        Assert.Equal((3UL, 3UL), (vertices, indices));
        var translation = new float[3];
        Assert.Equal(0, StandIn_GetInstance(renderer, 1, 10, translation));
        Assert.Equal(new[] { 4f, 5f, 6f }, translation);
        Assert.Equal(1, StandIn_GetSceneCount(renderer));
        var name = new StringBuilder(256);
        var position = new float[3];
        Assert.Equal(0, StandIn_GetScene(renderer, 0, out var sceneId, name, name.Capacity, position));
        Assert.Equal((3, "Entrance"), (sceneId, name.ToString()));
        Assert.Equal(new[] { 1f, 2f, 3f }, position);

        instance.Stop();
        Assert.True(instance.IsStopped);
        using var afterStop = instance.BeginApiScope();
        Assert.False(afterStop.TryGetWorldApi(out _));
    }

    [Fact]
    public void Renderer_errors_reach_the_caller_with_the_native_message()
    {
        var logger = new ListLogger();
        var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var failing = CreateInstance(logger, missing);
        var libraryReleased = false;
        failing.OnLibraryUsageChanged += (_, args) => libraryReleased |= !args.IsUsed;

        // A failed initialisation becomes the managed exception and leaves the instance stopped.
        Assert.Throws<EltadorInitializationException>(() => failing.Start(new StartupParameters()));
        Assert.True(failing.IsStopped);
        Assert.True(libraryReleased);
        Assert.True(failing.ShouldShowCrashWindow());
        Assert.Contains(logger.Lines, l => l.Contains("Invalid/inaccessible file (Renderer base path not found: " + missing + ")"));

        // A rejected world call returns its result and logs it under the wrapper's message.
        var instance = CreateInstance(logger, AppContext.BaseDirectory);
        Assert.True(instance.Start(new StartupParameters()));
        using (var scope = instance.BeginApiScope())
        {
            Assert.True(scope.TryGetWorldApi(out var world));
            Assert.Equal(EltadorResult.MODEL_DOES_NOT_EXIST, world.AddModelInstance(99, 1, ModelInstanceParams.FromMatrix(mat4.Identity)));
        }
        instance.Stop();
        Assert.Contains("WARNING: API Error: AddModelInstance: Model does not exist", logger.Lines);
    }

    // The engine's close callback arrives while the start is still running and the start then fails.
    private sealed class ClosedDuringStartInstance(IRendererLogger logger) : EltadorInstance(EltadorNativeApi.DefaultInterface, logger)
    {
        public Thread? CloseCallback { get; private set; }

        public bool StartClosedThenFailing() => Start(new StartupParameters(), () =>
        {
            var onClose = _onClose;
            CloseCallback = new Thread(() => onClose(0));
            CloseCallback.Start();
            // The callback waits for the start to end before it acts on the close.
            SpinWait.SpinUntil(() => CloseCallback.ThreadState.HasFlag(ThreadState.WaitSleepJoin), TimeSpan.FromSeconds(5));
            return (EltadorResult.INTERNAL_TIMEOUT, IntPtr.Zero);
        });
    }

    [Fact]
    public void A_clean_close_during_a_failing_start_releases_the_close_callback()
    {
        var instance = new ClosedDuringStartInstance(new ListLogger());

        Assert.Throws<EltadorInitializationException>(() => instance.StartClosedThenFailing());
        Assert.True(instance.IsStopped);
        Assert.True(instance.CloseCallback!.Join(TimeSpan.FromSeconds(5)), "the engine's close callback thread stays blocked");
    }

    // The native stand-in, whose intersection query runs on and holds its callback only as native code would.
    public class RunningQueryApi : DispatchProxy
    {
        public WeakReference? Callback;

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            if (method!.Name == nameof(IEltadorApiNative.Eltador_RequestFootprintPaths))
                Callback = new WeakReference(args![1]);
            else if (method.Name != nameof(IEltadorApiNative.Eltador_QueryIntersectionsOfGroup))
                return method.Invoke(EltadorNativeApi.DefaultInterface, args);
            else
                Callback = new WeakReference(args![3]);
            return EltadorResult.OK;
        }
    }

    [Fact]
    public async Task A_cancelled_intersection_query_keeps_its_callback_for_the_native_side()
    {
        var api = DispatchProxy.Create<IEltadorApiNative, RunningQueryApi>();
        var instance = CreateInstance(new ListLogger(), AppContext.BaseDirectory, api);
        Assert.True(instance.Start(new StartupParameters()));

        using (var scope = instance.BeginApiScope())
        {
            Assert.True(scope.TryGetIntersectionQueryApi(out var queries));
            var cancellation = new CancellationTokenSource();
            var query = queries.QueryIntersectionsOfGroup(5, cancellation.Token);
            cancellation.Cancel();
            Assert.Equal(EltadorResult.CANCELLED, (await query).Result);
        }
        GC.Collect();
        GC.WaitForPendingFinalizers();
        var callback = (EltadorAPI.EltadorCallbackGroupIntersectionsComputed?)((RunningQueryApi)(object)api).Callback!.Target;
        Assert.NotNull(callback);
        callback(0, 0, 0, 0, 0);
        instance.Stop();
    }

    [Fact]
    public async Task A_footprint_request_ended_by_a_stop_keeps_its_callback_for_the_native_side()
    {
        var api = DispatchProxy.Create<IEltadorApiNative, RunningQueryApi>();
        var instance = CreateInstance(new ListLogger(), AppContext.BaseDirectory, api);
        Assert.True(instance.Start(new StartupParameters()));

        Task stop;
        using (var scope = instance.BeginApiScope())
        {
            Assert.True(scope.TryGetFootprintImageApi(out var footprints));
            var request = footprints.RequestFootprintPaths();
            stop = Task.Run(instance.Stop);
            Assert.Equal(EltadorResult.CANCELLED, (await request).Result);
        }
        await stop;
        GC.Collect();
        GC.WaitForPendingFinalizers();
        var callback = (EltadorAPI.EltadorCallbackFootprintPaths?)((RunningQueryApi)(object)api).Callback!.Target;
        Assert.NotNull(callback);
        callback(0, 0, 0, 0, 0);
    }

    [Fact]
    public void Merged_normals_stay_perpendicular_and_unit_length_under_non_uniform_scale()
    {
        // One triangle in the plane x = y (its normal points along (1, -1, 0)), merged with its x axis stretched twice.
        var part = new ExtendedModelData();
        part.Vertices.AddRange(new[] { vec3.Zero, new vec3(1, 1, 0), vec3.UnitZ });
        var normal = new vec3(1, -1, 0).Normalized;
        part.Normals.AddRange(new[] { normal, normal, normal });
        var triangle = new IndexCollector(1);
        triangle.Indices.AddRange(new[] { 0, 1, 2 });
        part.IndexCollectors.Add(triangle);
        part.NumIndices = 3;

        var merged = new ExtendedModelData();
        merged.Add(part, mat4.Scale(2, 1, 1));

        var edge = merged.Vertices[1] - merged.Vertices[0];
        Assert.All(merged.Normals, n =>
        {
            Assert.Equal(0, vec3.Dot(n, edge), 4);
            Assert.Equal(0, vec3.Dot(n, merged.Vertices[2] - merged.Vertices[0]), 4);
            Assert.Equal(1, n.Length, 4);
        });
    }
}
