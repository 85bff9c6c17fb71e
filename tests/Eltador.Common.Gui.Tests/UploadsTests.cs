using System.IO;
using System.Net.Http;
using System.Text;
using Eltador.Account.Authentication;
using Eltador.Account;
using Eltador.Account.Client;
using Eltador.Authentication;
using Eltador.Endpoints;
using Eltador.FileSystem;
using Eltador.Gui;
using Eltador.Gui.Uploads;
using Eltador.License;
using Eltador.Network;
using Eltador.Panorama;
using Eltador.UploadsMigration;
using Eltador.WebStandalone;
using Eltador.WebStandalone.Client;
using Eltador.WebStandalone.Dto;
using EltadorWebServices;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Xunit;

namespace Eltador.Common.Gui.Tests;

/// <summary>
/// The uploads migration against the web-services stand-in: a package uploaded under a licence moves into the
/// signed-in user's account; signed out, it is reported back as failed and stays where it was.
/// </summary>
[Collection("Local web services")]
public class UploadsTests : IAsyncLifetime
{
    private const string User = "ada@example.org";
    private const string Password = "lovelace";

    private readonly IHttpProvider _http = new HttpProvider(new NoProxy());
    private readonly WebServicesEndpoints _endpoints = new();
    private readonly string _panoramas = Directory.CreateTempSubdirectory("eltador-panoramas-").FullName;
    private WebApplication _server;
    private AuthenticationManager _authentication;

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port; the real address is read back from Urls.
        _server = StandInServer.Create(["--urls", "http://127.0.0.1:0"]);
        await _server.StartAsync();
        // A process-wide variable, so this class shares its collection with the feedback tests and
        // the two never run at the same time.
        Environment.SetEnvironmentVariable(WebServicesEndpoints.LocalServerVariable, _server.Urls.First());
        _endpoints.SetCurrentEndpointType(EndpointType.Local);
        _authentication = new AuthenticationManager(new AccountClient(_http, _endpoints.UseAccountEndpoint()));
        using var client = new HttpClient();
        var content = new StringContent(JsonConvert.SerializeObject(new { Username = User, Password }), Encoding.UTF8, "application/json");
        (await client.PostAsync(new Uri(new Uri(_server.Urls.First()), "test/users"), content)).EnsureSuccessStatusCode();
    }

    public async Task DisposeAsync()
    {
        await _server.DisposeAsync();
        // The server is stopped before its panorama directory is removed.
        Directory.Delete(_panoramas, true);
    }

    [Fact]
    public async Task ALicencesUploadMovesIntoTheAccountOnlyWhenSignedIn()
    {
        // A single licence with an empty id, under which the package is uploaded.
        var license = Fake.Of<IEltadorLicense>((m, a) => m.Name == "get_AllLicenses" ? new[] { new LicenseInfo { LicenseId = string.Empty } } : null);
        var online = new OnlineWebStandaloneProvider(new OnlineWebStandaloneClient(_http, _endpoints.UseWebStandaloneEndpoint()), new UserData(), license);
        var uploaded = await online.UploadAsync(new UploadPackageData { ProjectName = "Tower", EltadorVersion = "2025.1", Content = [1, 2, 3] }, null, CancellationToken.None);
        var accountClient = new AccountWebStandaloneClient(new HttpProviders(_http, new TokenAuthenticateHttpProvider(_http, _authentication)), _endpoints.UseWebStandaloneEndpoint());
        var data = new UploadsMigrationDataProvider(new LocalPanoramaProvider(new EmptyLogger(), new NativeFileSystemProvider(new EmptyLogger()), _panoramas), online);
        var controller = new UploadsMigrationController(data, null, null, null, null, accountClient, new EmptyLogger());
        var progress = new ProgressInfo();

        // Signed out, the package is reported as failed, yet progress still counts it: one of one.
        var signedOut = await controller.MigrateUploadsAsync(progress, CancellationToken.None);

        Assert.Empty(signedOut.FailedPanoramas);
        Assert.Equal(uploaded.PackageId, Assert.Single(signedOut.FailedStandalones).Id);
        Assert.Equal((1, 1), (progress.Value, progress.Maximum));

        await _authentication.AuthenticateAsync(User, Password);
        var signedIn = await controller.MigrateUploadsAsync(new ProgressInfo(), CancellationToken.None);

        Assert.Empty(signedIn.FailedStandalones);
        Assert.Equal(uploaded.PackageId, Assert.Single(await accountClient.GetAllAsync()).Id);
        // Once moved, nothing is left to migrate.
        Assert.False((await data.GetAllMigrationDataAsync()).HasData);
    }

    private sealed class NoProxy : IWebProxyProvider
    {
        public event EventHandler ProxyChanged;

        public System.Net.IWebProxy GetProxy(Uri requestUri = null) => null;
    }

    private sealed class UserData : IUserDataProvider
    {
        public string CustomerId => string.Empty;

        public string UserIdForPanorama => "ada//studio";

        public string UserIdForWebExport => "ada//studio";
    }
}
