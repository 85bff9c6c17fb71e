using System.IO;
using System.Runtime.InteropServices;
using Eltador.Bootstrapping;
using Eltador.EltadorSettings.Localization;
using Eltador.Gui.Renderer;
using Eltador.RendererApi;
using Unity;
using Xunit;

namespace Eltador.Host.Desktop.Tests;

/// <summary>
/// The standalone host's start as <see cref="EltadorStandaloneHost"/>'s constructor makes it, over its own
/// <see cref="StandaloneApplicationDirectories"/> (the renderer stand-in's Eltador.dll beside the host): the
/// <see cref="StandaloneBootstrapper"/>'s RegisterTypes, Initialize, Link, the renderer version, Load, the renderer window
/// shown and the renderer started on the stand-in, then the first world sent, read back through the stand-in's getters.
/// </summary>
public class StandaloneHostTests
{
    [Fact]
    public async Task TheStandaloneHostStartsTheRendererWindowAndSendsItsFirstWorld()
    {
        using var container = new UnityContainer();
        container.RegisterInstance<ILoggerFactory>(EltadorPlugin.CreateLoggerFactory("EltadorStandaloneHost"));
        var bootstrapper = new StandaloneBootstrapper();
        bootstrapper.RegisterTypes(container);
        bootstrapper.Initialize(container);
        bootstrapper.Link(container);
        Assert.False(string.IsNullOrEmpty(container.Resolve<IRendererVersionReader>().ReadVersion()));
        bootstrapper.Load(container);

        var languages = container.Resolve<ILanguagesProvider>();
        var manager = container.Resolve<RendererWindowHostManager>();
        Assert.True(await manager.ShowAsync(new StartupParameters
        {
            Standalone = true,
            PreInitCommands = [RendererSettingsCommandHelper.ParseAsCommand("g_locale", languages.ActiveLanguage.Name)]
        }));
        var window = manager.ActiveWindow;
        Assert.True(window.Dispatcher.Invoke(() => window.IsLoaded));

        // An empty root with the default materials; the world states' entity groups (assets 1, massings 4) stay.
        container.Resolve<StandaloneEltadorView>().OnRendererLoaded();
        var (models, instances, materials, lights, assetGroup, massingGroup) =
            ReadBack(((EltadorInstance)container.Resolve<IEltadorInstance>()).Instance);
        Assert.Equal((0, 0, 0), (models, instances, lights));
        Assert.True(materials >= 1);
        Assert.Equal((0, 0), (assetGroup, massingGroup));

        window.Dispatcher.Invoke(window.Close);
        EltadorPlugin.Shutdown(container);
    }

    /// <summary>
    /// The renderer stand-in's counts of models, instances, materials and lights, and the sizes of the entity groups of the
    /// assets (1) and the massings (4), -1 where a group is missing.
    /// </summary>
    private static unsafe (int, int, int, int, int, int) ReadBack(nint renderer)
    {
        nint library = NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "Eltador.dll"));
        var getCounts = (delegate* unmanaged<nint, int*, int*, int*, int*, int>)NativeLibrary.GetExport(library, "StandIn_GetCounts");
        var getEntityGroupSize = (delegate* unmanaged<nint, int, int>)NativeLibrary.GetExport(library, "StandIn_GetEntityGroupSize");
        int models, instances, materials, lights;
        Assert.Equal(0, getCounts(renderer, &models, &instances, &materials, &lights));
        return (models, instances, materials, lights, getEntityGroupSize(renderer, 1), getEntityGroupSize(renderer, 4));
    }
}
