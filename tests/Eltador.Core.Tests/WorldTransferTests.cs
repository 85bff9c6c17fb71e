using System.Runtime.InteropServices;
using Eltador.Bootstrapping;
using Eltador.Cad.ExportedWorld;
using Eltador.DynamicMarshal;
using Eltador.EltadorSettings;
using Eltador.IO;
using Eltador.Materials;
using Eltador.RendererApi;
using Eltador.ViewManagement;
using Eltador.WorldTransfer;
using GlmSharp;
using Unity;
using Unity.Resolution;
using Xunit;

namespace Eltador.Core.Tests;

/// <summary>
/// World transfer: a small exported world (a model with one mesh and a material, one instance, a light) sent through
/// <see cref="EltadorView"/>, resolved from the core's container with the registrations a host plug-in adds, into the
/// renderer stand-in, and read back through its StandIn_ getters. The parts that need the CAD host's documents and
/// views, and the asset downloads (no asset is in this world), are handed in empty.
/// </summary>
public unsafe class WorldTransferTests
{
    [Fact]
    public void ASmallExportedWorldIsSentIntoTheRenderer()
    {
        using var container = new UnityContainer();
        new WorldTransferHost().RegisterTypes(container);
        container.Resolve<SettingsDataProvider>().InitializeSettings();
        container.Resolve<LinkEltadorInstanceToDynamicLoadedLibrary>();
        var instance = (EltadorInstance)container.Resolve<IEltadorInstance>();
        var view = container.Resolve<IEltadorView>(new DependencyOverride<IFavoriteViewSyncer>(new NoFavoriteViews()),
            new ParameterOverride("rendererActiveDocumentObserver", null), new ParameterOverride("assetRendererDataProvider", null),
            new ParameterOverride("assetLoader", null), new ParameterOverride("rpcReplacementProvider", null));
        Assert.True(instance.Start(new StartupParameters()));
        try
        {
            var material = new ExportId("wall");
            var mesh = new ExportedModelDefinition
            {
                Id = new ExportId("box"),
                Content = new ExportedGeometry { Faces = [new ExportedFace { Points = [new vec3(0, 0, 0), new vec3(1, 0, 0), new vec3(0, 1, 0)], TriangleIndices = [0, 1, 2], MaterialFront = material, MaterialBack = material, IsVisible = true, IsLayerVisible = true }] },
            };
            var light = new ExportedModelDefinition { Id = new ExportId("lamp"), Content = new ExportedPointLight { Intensity = 100, Color = new dvec3(1, 1, 1) } };
            var root = new ExportedModelInstance
            {
                Id = ExportId.SpecialRootInstance, IsVisible = true, IsLayerVisible = true, Transformation = dmat4.Identity,
                Definition = new ExportedModelDefinition { Id = ExportId.SpecialRootDefinition, SubInstances =
                [
                    new ExportedModelInstance { Id = new ExportId("box 1"), Definition = mesh, Transformation = dmat4.Translate(2, 3, 4), FrontMaterial = material, BackMaterial = material, IsVisible = true, IsLayerVisible = true },
                    new ExportedModelInstance { Id = new ExportId("lamp 1"), Definition = light, Transformation = dmat4.Identity, IsVisible = true, IsLayerVisible = true },
                ] },
            };
            var wall = new ExportedMaterial("wall", new MaterialParameter(), TextureParams.Default);

            view.SendNewModel(null, root, new Dictionary<ExportId, WorldGraphMaterial> { [material] = new WorldGraphMaterial { MainMaterial = wall } });

            SentModelInstance sent = Assert.Single(view.Instances.Values);
            nint renderer = instance.Instance;
            nint library = NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "Renderer", "Bin64", "Eltador.dll"));
            var getCounts = (delegate* unmanaged<nint, int*, int*, int*, int*, int>)NativeLibrary.GetExport(library, "StandIn_GetCounts");
            var getModel = (delegate* unmanaged<nint, uint, ulong*, ulong*, int>)NativeLibrary.GetExport(library, "StandIn_GetModel");
            var getInstance = (delegate* unmanaged<nint, uint, uint, float*, int>)NativeLibrary.GetExport(library, "StandIn_GetInstance");
            int models, instances, materials, lights;
            ulong vertices, indices;
            float* translation = stackalloc float[3];
            Assert.Equal(0, getCounts(renderer, &models, &instances, &materials, &lights));
            Assert.Equal((1, 1, 1), (models, instances, lights));
            Assert.True(materials >= 1);
            Assert.Equal(0, getModel(renderer, (uint)sent.Model.ModelId, &vertices, &indices));
            Assert.Equal(3ul, indices);
            Assert.Equal(0, getInstance(renderer, (uint)sent.Model.ModelId, (uint)sent.InstanceId, translation));
            Assert.Equal(new[] { 2f, 3f, 4f }, new[] { translation[0], translation[1], translation[2] });
        }
        finally
        {
            instance.Stop();
        }
    }

    /// <summary>
    /// The core's registrations plus what a host plug-in adds for the world transfer (as the proxy plug-in does),
    /// with calling-thread dispatchers in place of the WPF ones.
    /// </summary>
    private sealed class WorldTransferHost : BootstrapperBase
    {
        public override void RegisterTypes(IUnityContainer container)
        {
            base.RegisterTypes(container);
            container.RegisterInstance<ILoggerFactory>(new TestLoggerFactory());
            container.RegisterInstance<IApplicationDirectories>(new TestDirectories());
            container.RegisterInstance<IHostVersionReader>(new TestHostVersion());
            container.RegisterInstance<ILogger>(new EmptyLogger());
            container.RegisterSingleton<EltadorViewIdManager>();
            container.RegisterInterfaceAndTypeSingleton<IEltadorView, EltadorView>();
            container.RegisterInterfaceAndTypeSingleton<ILiveUpdatesState, LiveUpdatesState>();
            container.RegisterInterfaceAndTypeSingleton<IEltadorMaterialCollection, EltadorMaterialCollection>();
            container.RegisterSingleton<ITextureCache, TextureCache>();
        }

        protected override void RegisterDispatchers(IUnityContainer container)
        {
            container.RegisterInstance<IEltadorUiDispatcher>(new TestDispatcher());
            container.RegisterInstance<ICadDispatcher>(new TestDispatcher());
        }
    }

    private sealed class NoFavoriteViews : IFavoriteViewSyncer
    {
        public void SendToEltador() { }
    }

    private sealed class TestHostVersion : IHostVersionReader
    {
        public string HostName => "Test";
        public string ReadHostVersion() => "1.0";
    }

    private sealed class TestLoggerFactory : ILoggerFactory
    {
        public LogLevel GlobalLogLevel { get; set; }
        public ILogger CreateLogger(string name) => new EmptyLogger();
    }

    private sealed class TestDirectories : IApplicationDirectories
    {
        public string RootPath => AppContext.BaseDirectory;
        public string PathToRendererBinaries => Path.Combine(AppContext.BaseDirectory, "Renderer", "Bin64");
        public string PathToRendererTextures => Path.Combine(AppContext.BaseDirectory, "Renderer", "SystemData", "Textures");
        public string LocalizationBaseDir => AppContext.BaseDirectory;
        public string EltadorStandaloneHostLauncherDir => AppContext.BaseDirectory;
        public string AssetConverterGltfExe => null;
    }

    private sealed class TestDispatcher : IEltadorUiDispatcher, ICadDispatcher
    {
        public void Post(Action action) => action();
        public void Invoke(Action action, CancellationToken cancellationToken = default) => action();
        public void Invoke(Func<Task> function, CancellationToken cancellationToken = default) => function().GetAwaiter().GetResult();
        public T Invoke<T>(Func<T> func, CancellationToken cancellationToken = default) => func();
        public Task InvokeAsync(Action action, CancellationToken cancellationToken = default) { action(); return Task.CompletedTask; }
        public Task InvokeAsync(Func<Task> function, CancellationToken cancellationToken = default) => function();
        public bool CheckAccess() => true;
    }
}
