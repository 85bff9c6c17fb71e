using Eltador.Bootstrapping;
using Eltador.DynamicMarshal;
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.License;
using Eltador.License.Dto;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.Screenshot;
using Unity;
using Xunit;

namespace Eltador.Core.Tests;

/// <summary>
/// The renderer as the bootstrapper binds it: IEltadorApiNative bound at run time to the renderer stand-in
/// (stubs/EltadorRenderer, Renderer/Bin64/Eltador.dll next to the test output), and the screenshot through it.
/// </summary>
public class RendererTests : IDisposable
{
    private readonly ILogger _logger = new EmptyLogger();
    private readonly string _directory = Directory.CreateTempSubdirectory("eltador-renderer-").FullName;
    private readonly EltadorInstance _instance;

    public RendererTests()
    {
        var container = new UnityContainer();
        container.RegisterInstance<ILogger>(_logger);
        container.RegisterInstance<IApplicationDirectories>(new RendererBinaries());

        var api = BootstrapperBase.CreateNativeEltadorWrapper(container);
        _instance = new EltadorInstance(api, new RendererLogger(_logger));
        _ = new LinkEltadorInstanceToDynamicLoadedLibrary(_instance, api);
    }

    public void Dispose()
    {
        if (_instance.IsRunning)
            _instance.Stop();
        Directory.Delete(_directory, true);
    }

    [Fact]
    public void InstanceStartsOnTheRendererStandIn()
    {
        Assert.True(_instance.Start(new StartupParameters()));
        Assert.True(_instance.IsRunning);
    }

    [Fact]
    public async Task ScreenshotIsRefusedWithoutARunningRendererOrALicenceThatAllowsIt()
    {
        var executor = CreateScreenshotExecutor(LicenseType.Floating, LicenseFeatureSet.Empty, LicenseError.ServiceIsUnavailable);
        await Assert.ThrowsAsync<EltadorNotStartedException>(() => executor.TakeScreenshotToTempFileAsync());

        Assert.True(_instance.Start(new StartupParameters()));
        await Assert.ThrowsAsync<EltadorLicenseInvalidException>(() => executor.TakeScreenshotToTempFileAsync());
    }

    [Fact]
    public void OneCaptureHoldsTheRendererAtATime()
    {
        var captureState = new ApiCaptureState();
        captureState.Occupy(CaptureStates.CaptureVideo);

        Assert.Throws<CaptureStateCouldNotOccupyException>(() => captureState.Occupy(CaptureStates.CaptureScreenshot));
        Assert.Throws<CaptureStateCouldNotReleaseException>(() => captureState.Release(CaptureStates.CaptureScreenshot));

        captureState.Release(CaptureStates.CaptureVideo);
        Assert.True(captureState.IsAvailable);
    }

    private ScreenshotExecutor CreateScreenshotExecutor(LicenseType type, LicenseFeatureSet featureSet, LicenseError error)
    {
        var license = new StateLicense(new LicenseInfo
        {
            LicenseData = new LicenseData { Type = type },
            LicenseStatus = new LicenseStatus { Error = error, FeatureSet = featureSet }
        });
        var licenseLogic = new LicenseLogic(_instance, license);

        var fileSystem = new NativeFileSystemProvider(_logger);
        var settings = new SettingsDataProvider(new SettingsSerializer(_logger), fileSystem, _logger, _directory);
        settings.InitializeSettings();

        return new ScreenshotExecutor(settings, null, null, _instance, new ScreenshotCaptureState(new ApiCaptureState()), fileSystem, licenseLogic);
    }
}
