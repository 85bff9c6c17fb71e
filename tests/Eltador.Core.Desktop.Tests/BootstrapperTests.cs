using System.Reflection;
using Eltador.Bootstrapping;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Core.Tests;
using Eltador.IO;
using Eltador.License;
using Eltador.Account.Authentication;
using Eltador.Authentication;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.Endpoints;
using Eltador.Gui;
using Eltador.Materials;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererAssetLibrary;
using Eltador.UserAccounts;
using Eltador.VideoRecording;
using Eltador.ViewManagement;
using Eltador.WorldExport;
using Eltador.WorldTransfer;
using EltadorWebServices;
using Microsoft.AspNetCore.Builder;
using Unity;
using Xunit;

[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

namespace Eltador.Core.Desktop.Tests;

/// <summary>
/// The core's container as a host plug-in builds it, on this thread's WPF dispatcher: RegisterTypes, Initialize, Link
/// and Load of <see cref="BootstrapperBase"/>, then the renderer instance started on the renderer stand-in.
/// </summary>
public class BootstrapperTests
{
    [Fact]
    public void TheContainerIsBuiltAndTheRendererStartsButWithoutALicenceTheStartIsNotAllowed() => UiThread.Run(async () =>
    {
        // The licence server: the refusing stand-in, on the Local endpoint as the settings file picks it at the start.
        await using var server = StandInServer.Create(["--urls", "http://127.0.0.1:0"]);
        var licenceRequests = 0;
        server.Use((context, next) =>
        {
            if (context.Request.Path.StartsWithSegments("/license"))
                Interlocked.Increment(ref licenceRequests);
            return next(context);
        });
        await server.StartAsync();
        Environment.SetEnvironmentVariable(WebServicesEndpoints.LocalServerVariable, server.Urls.First());
        using var container = CoreHost.Build(PluginEndpointType.Local);

        // The licence reads its keys as soon as it is made, during the start: already of the stand-in.
        for (var until = DateTime.Now.AddSeconds(30); licenceRequests == 0 && DateTime.Now < until;)
            await Task.Delay(50);
        Assert.NotEqual(0, licenceRequests);

        var instance = container.Resolve<IEltadorInstance>();
        Assert.True(instance.Start(new StartupParameters()));
        instance.Stop();

        await container.Resolve<IEltadorLicense>().UpdateAsync();
        Assert.False(container.Resolve<ILicenseLogic>().IsFeatureStartEltadorAvailable);
    });
}

/// <summary>
/// What a host plug-in adds to the core's registrations (as the proxy plug-in and the GUI bootstrapper do): its logger
/// factory, the installed folders (the renderer stand-in beside the tests), the CAD host's documents and data, the
/// core's own world-transfer classes, and empty parts for the host's windows and services that the tests don't use.
/// </summary>
internal class CoreHost : BootstrapperBase
{
    /// <summary>
    /// Builds the container as the program joins it: RegisterTypes, Initialize, Link, Load; <paramref name="endpoint"/>
    /// is the web-services endpoint of the settings, when given.
    /// </summary>
    public static UnityContainer Build(PluginEndpointType? endpoint = null)
    {
        // The installed renderer's horizon textures folder, which the renderer's settings are read from.
        Directory.CreateDirectory(Path.Combine(new RendererBinaries().PathToRendererTextures, "Horizons"));
        var container = new UnityContainer();
        var bootstrapper = new CoreHost();
        bootstrapper.RegisterTypes(container);
        if (endpoint is { } endpointType)
            container.Resolve<IProjectSettings>().WebservicesEndpoint = endpointType;
        bootstrapper.Initialize(container);
        bootstrapper.Link(container);
        bootstrapper.Load(container);
        return container;
    }

    public override void RegisterTypes(IUnityContainer container)
    {
        base.RegisterTypes(container);
        container.RegisterInstance<ILoggerFactory>(new EmptyLoggerFactory());
        container.RegisterInstance<IApplicationDirectories>(new RendererBinaries());
        container.RegisterInstance<ICadEmbeddedData>(new MemoryEmbeddedData());
        container.RegisterInstance<ICadDocuments>(new OneDocument());
        container.RegisterSingleton<EltadorViewIdManager>();
        container.RegisterInterfaceAndTypeSingleton<IEltadorView, EltadorView>();
        container.RegisterInterfaceAndTypeSingleton<ILiveUpdatesState, LiveUpdatesState>();
        container.RegisterInterfaceAndTypeSingleton<IEltadorMaterialCollection, EltadorMaterialCollection>();
        container.RegisterInterfaceAndTypeSingleton<IModifiableMaterialsCollection, ModifiableMaterialsCollection>();
        container.RegisterInterfaceAndTypeSingleton<IModifiableWorldTree, ModifiableWorldTree>();
        container.RegisterSingleton<ITextureCache, TextureCache>();
        container.RegisterInstance(HostPart.Create<IHostVersionReader>());
        container.RegisterInstance(HostPart.Create<ILicensingWindowFactory>());
        container.RegisterInstance(HostPart.Create<IModalDialogManager>());
        container.RegisterInstance(HostPart.Create<IAuthenticationManager>());
        container.RegisterInstance(HostPart.Create<IChaosAuthenticationManager>());
        container.RegisterInstance(HostPart.Create<IHostBlockedState>());
        container.RegisterInstance(HostPart.Create<IInteractionService>());
        container.RegisterInstance(HostPart.Create<IRendererWindowInteractionProvider>());
        container.RegisterInstance(HostPart.Create<ICadViews>());
        container.RegisterInstance(HostPart.Create<IEltadorCameraSync>());
        container.RegisterInstance(HostPart.Create<IViewExportManager>());
        container.RegisterInstance(HostPart.Create<IAssetMouseState>());
        container.RegisterInstance(HostPart.Create<IVideoEditor>());
        container.RegisterInstance(HostPart.Create<IFavoriteViewSyncer>());
        container.RegisterInstance(HostPart.Create<IRendererActiveDocumentObserver>());
        container.RegisterInstance(HostPart.Create<IWorldInfoProvider>());
        container.RegisterInstance(HostPart.Create<IHttpProviders>());
        container.RegisterInstance(HostPart.Create<IProgressInfo>());
    }
}

/// <summary>
/// The host with one open document (<see cref="Document"/>).
/// </summary>
internal sealed class OneDocument : ICadDocuments
{
    public ICadDocument ActiveDocument { get; } = new Document();
    public ICadDocument[] GetAllDocuments() => [ActiveDocument];
    public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;
    public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
    public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
    public event EventHandler<DocumentRenamedEventArgs> DocumentRenamed;
    public event EventHandler<DocumentAccessChangedEventArgs> DocumentAccessChanged;
}

/// <summary>
/// A part of the host that the core resolves but the test does not use: every call does nothing and answers empty.
/// </summary>
public class HostPart : DispatchProxy
{
    public static T Create<T>() => DispatchProxy.Create<T, HostPart>();

    protected override object Invoke(MethodInfo method, object[] args) => Empty(method.ReturnType);

    private static object Empty(Type type) =>
        type == typeof(void) ? null :
        type == typeof(Task) ? Task.CompletedTask :
        type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>)
            ? typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()).Invoke(null, [Empty(type.GetGenericArguments()[0])]) :
        type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) :
        type.IsValueType ? Activator.CreateInstance(type) : null;
}
