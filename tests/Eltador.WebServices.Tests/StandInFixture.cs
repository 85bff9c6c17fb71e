/*
 * Brings up one server for an xUnit test collection and gives its tests shared clients. ServerUri,
 * Authentication and HttpProviders stay null until InitializeAsync has finished. The endpoint is
 * chosen through an environment variable, which affects the whole process. A user is registered on
 * the server before any test runs. PostAsync sends JSON through its own HttpClient, so those calls
 * carry no token from the fixture's providers.
 */
using IWebProxy = System.Net.IWebProxy;
using System.Text;
using Eltador.Account;
using Eltador.Account.Authentication;
using Eltador.Account.Client;
using Eltador.Authentication;
using Eltador.Endpoints;
using Eltador.Network;
using EltadorWebServices;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Xunit;

namespace Eltador.WebServices.Tests;

/// <summary>
/// Starts the stand-in server on a free loopback port, points the LOCAL endpoint at it and wires the clients' HTTP
/// providers the way the program does: the authorized provider adds the token of the account client's sign-in.
/// </summary>
public sealed class StandInFixture : IAsyncLifetime
{
    public const string User = "ada@example.org";
    public const string Password = "correct horse";

    private WebApplication _server;

    public Uri ServerUri { get; private set; }

    public WebServicesEndpoints Endpoints { get; } = new();

    public IHttpProvider HttpProvider { get; } = new HttpProvider(new NoProxyProvider());

    public AuthenticationManager Authentication { get; private set; }

    public IHttpProviders HttpProviders { get; private set; }

    public async Task InitializeAsync()
    {
        // Port 0 lets the operating system pick a free port, and the bound address is read back
        // from Urls after StartAsync.
        _server = StandInServer.Create(["--urls", "http://127.0.0.1:0"]);
        await _server.StartAsync();
        ServerUri = new Uri(_server.Urls.First());
        // This is set before the endpoint type is switched to Local and before the account client
        // takes its endpoint.
        Environment.SetEnvironmentVariable(WebServicesEndpoints.LocalServerVariable, ServerUri.ToString());
        Endpoints.SetCurrentEndpointType(EndpointType.Local);

        Authentication = new AuthenticationManager(new AccountClient(HttpProvider, Endpoints.UseAccountEndpoint()));
        HttpProviders = new HttpProviders(HttpProvider, new TokenAuthenticateHttpProvider(HttpProvider, Authentication));
        // Registers the account named by User and Password; a non-success status fails the
        // fixture's setup.
        await PostAsync("test/users", new { Username = User, Password });
    }

    /// <summary>
    /// Seeding calls that only tests make.
    /// </summary>
    public async Task PostAsync(string path, object body)
    {
        using var client = new HttpClient();
        // Newtonsoft.Json keeps the property names as written, so the body carries Username and
        // Password.
        var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        (await client.PostAsync(new Uri(ServerUri, path), content)).EnsureSuccessStatusCode();
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();

    private sealed class NoProxyProvider : IWebProxyProvider
    {
        public event EventHandler ProxyChanged;

        /// <summary>
        /// A null proxy sends every request directly.
        /// </summary>
        public IWebProxy GetProxy(Uri requestUri = null) => null;
    }
}

/// <summary>
/// Test classes marked with this collection name share one fixture instance and run one after
/// another against the same server.
/// </summary>
[CollectionDefinition(Name)]
public class StandInCollection : ICollectionFixture<StandInFixture>
{
    public const string Name = "stand-in server";
}
