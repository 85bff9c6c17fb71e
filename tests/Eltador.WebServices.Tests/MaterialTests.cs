using System.Globalization;
using System.Text;
using Eltador.MaterialDeployment.Adapter;
using Eltador.MaterialDeployment.Adapter.Clients;
using Xunit;

namespace Eltador.WebServices.Tests;

[Collection(StandInCollection.Name)]
public class MaterialTests(StandInFixture fixture)
{
    [Fact]
    public async Task MaterialPackagesAndThumbnailsAreDownloaded()
    {
        var guids = Enumerable.Range(0, 3).Select(_ => Guid.NewGuid()).ToList();
        for (var i = 0; i < guids.Count; i++)
        {
            await fixture.PostAsync("test/materials", new
            {
                Guid = guids[i],
                Revision = 4,
                Names = new Dictionary<string, string> { ["en-US"] = $"Brick {i}" },
                Thumbnail = Convert.ToBase64String([(byte)i]),
                Package = Convert.ToBase64String(Encoding.UTF8.GetBytes($"package {i}"))
            });
        }

        var client = new MaterialDeploymentClient(new EmptyLogger(), new MaterialClient(fixture.HttpProvider, fixture.Endpoints.UseMaterialDeploymentEndpoint()));

        var packages = await client.GetMaterialPackageAsync(guids);
        // Packages come back in the order the Guids were requested.
        Assert.Equal(["package 0", "package 1", "package 2"], packages.Select(stream => new StreamReader(stream).ReadToEnd()));

        var materials = (await client.GetMetaAsync(guids, CultureInfo.GetCultureInfo("en-US"))).ToList();
        // Metadata is also returned in request order, so index 2 is Brick 2.
        Assert.Equal("Brick 2", materials[2].Name);
        Assert.Equal([(byte)1], materials[1].Thumbnail);
    }
}
