using System.Globalization;
using Eltador.Bootstrapping;
using Eltador.Core.Tests;
using Eltador.DynamicMarshal;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.IO;
using Eltador.License;
using Eltador.License.Dto;
using Eltador.RendererApi;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace Eltador.Host.Tests;

/// <summary>
/// The standalone host's start (<see cref="EltadorStandaloneHost"/>) up to the renderer window. Its
/// <see cref="StandaloneBootstrapper"/> derives from the GUI's UiBootstrapper, whose steps make WPF dispatcher threads
/// and windows that cannot exist on Linux; so the core's container is built by <see cref="BootstrapperBase"/> with
/// calling-thread dispatchers, and the standalone registrations the renderer start rests on are added as
/// StandaloneBootstrapper makes them (its native-wrapper factory itself). Then the host's steps run in its order:
/// settings (Initialize), renderer library link and language (Link), renderer version (between Link and Load), and
/// the renderer start that RendererWindowHostManager.ShowAsync makes once the host window is shown. The view's first
/// world (StandaloneEltadorView.OnRendererLoaded) reads the settings' observable projection, which needs the WPF
/// runtime (WindowsBase's weak-event managers): compile-only here.
/// </summary>
public class StandaloneHostTests
{
    [Fact]
    public void TheStandaloneHostStartsTheRenderer()
    {
        using var container = new UnityContainer();
        new StandaloneCore().RegisterTypes(container);

        container.Resolve<SettingsDataProvider>().InitializeSettings();
        container.Resolve<LinkEltadorInstanceToDynamicLoadedLibrary>();
        var languages = container.Resolve<ILanguagesProvider>();
        languages.SetActiveLanguage(CultureInfo.CurrentUICulture.Name);
        Assert.Equal("en", languages.ActiveLanguage.Name);
        Assert.False(string.IsNullOrEmpty(container.Resolve<IRendererVersionReader>().ReadVersion()));

        var instance = container.Resolve<IEltadorInstance>();
        Assert.True(instance.Start(new StartupParameters
        {
            Standalone = true,
            PreInitCommands = [RendererSettingsCommandHelper.ParseAsCommand("g_locale", languages.ActiveLanguage.Name)]
        }));
        instance.Stop();
    }

    [Fact]
    public async Task TheStandaloneLicenceHoldsNoLicenceAndRefusesKeysAndSessions()
    {
        var license = new StandaloneEltadorLicense();

        Assert.False(license.OccupiesSeat() || license.IsTrialValid());
        Assert.Equal(LicenseError.InvalidKey, await license.SetNewLicenseKeyAsync("ANY-KEY"));
        await Assert.ThrowsAsync<InactiveLicenseException>(() => license.EnterCriticalCodeAsync());
    }

    private sealed class StandaloneCore : BootstrapperBase
    {
        public override void RegisterTypes(IUnityContainer container)
        {
            base.RegisterTypes(container);
            container.RegisterInstance<ILoggerFactory>(new EmptyLoggerFactory());
            container.RegisterInstance<ILogger>(new EmptyLogger());
            container.RegisterInstance<IApplicationDirectories>(new RendererBinaries());
            container.RegisterFactory<IEltadorApiNative>(StandaloneBootstrapper.CreateNativeEltadorWrapper_Standalone, new ContainerControlledLifetimeManager());
            container.RegisterInterfaceAndTypeSingleton<ILanguagesProvider, StandaloneLanguagesProvider>();
        }

        protected override void RegisterDispatchers(IUnityContainer container)
        {
            container.RegisterInstance<IEltadorUiDispatcher>(new CallingThreadDispatcher());
            container.RegisterInstance<ICadDispatcher>(new CallingThreadDispatcher());
        }
    }
}
