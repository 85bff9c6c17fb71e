using Eltador.Account;
using Eltador.Account.Authentication;
using Eltador.AssetDeployment;
using Eltador.Endpoints;
using Xunit;

namespace Eltador.WebServices.Tests;

/// <summary>
/// Tests in one collection share a single StandInFixture and its sign-in state, and do not run in
/// parallel with each other.
/// </summary>
[Collection(StandInCollection.Name)]
public class AccountTests(StandInFixture fixture)
{
    [Fact]
    public async Task SignInGivesATokenOnlyForTheRightPasswordAndOnlyToItsHost()
    {
        var authentication = fixture.Authentication;

        Assert.Equal(AuthenticationStatus.UNAUTHENTICATED, await authentication.AuthenticateAsync(StandInFixture.User, "wrong"));
        // A failed sign-in leaves no token for the server's host.
        Assert.Null(await authentication.GetAuthenticationTokenAsync(fixture.ServerUri.Host));

        Assert.Equal(AuthenticationStatus.AUTHENTICATED, await authentication.AuthenticateAsync(StandInFixture.User, StandInFixture.Password));
        Assert.NotNull(await authentication.GetAuthenticationTokenAsync(fixture.ServerUri.Host));
        // The token is tied to the host it was issued for; the asset host gets none.
        Assert.Null(await authentication.GetAuthenticationTokenAsync("api2.assets.example"));
    }

    [Fact]
    public void TheEndpointSelectionMovesEveryClient()
    {
        var endpoints = new WebServicesEndpoints();
        // Endpoints are taken before the switches and asserted after them, so they follow the
        // current endpoint type.
        var assets = endpoints.UseLegacyAssetDeploymentEndpoint();
        var account = endpoints.UseAccountEndpoint();
        Assert.Equal("api2.assets.example", assets.Uri.Host);

        endpoints.SetCurrentEndpointType(EndpointType.Sandbox);
        Assert.Equal("api2-sbx.assets.example", assets.Uri.Host);

        // LOCAL goes to the stand-in server and keeps each service's path.
        endpoints.SetCurrentEndpointType(EndpointType.Local);
        Assert.Equal(fixture.ServerUri.Authority, assets.Uri.Authority);
        Assert.Equal(new Uri(fixture.ServerUri, "v6/"), account.Uri);
    }
}
