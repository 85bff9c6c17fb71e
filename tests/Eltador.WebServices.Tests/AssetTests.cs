using System.Globalization;
using System.IO.Compression;
using System.Net;
using Eltador.AssetDeployment;
using Eltador.AssetDeployment.Clients;
using Eltador.AssetDeployment.Clients.Legacy;
using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.AssetDeployment.Dtos.Categories;
using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.FileFormats.AssetFormat;
using Eltador.FileFormats.AssetFormat.Serialization;
using Eltador.Localization.Dto;
using Eltador.WebServices.Errors;
using Xunit;

namespace Eltador.WebServices.Tests;

[Collection(StandInCollection.Name)]
public class AssetTests(StandInFixture fixture)
{
    private static readonly CultureInfo English = CultureInfo.GetCultureInfo("en-US");

    private IWebServiceEndpoint Endpoint => fixture.Endpoints.UseLegacyAssetDeploymentEndpoint();

    [Fact]
    public async Task AssetsAreFilteredPagedAndReadByKeyWithTheirFiles()
    {
        // SeedAsync signs in and stores Oak, Birch and Stool; Birch is returned.
        var (trees, birch) = await SeedAsync();
        var assets = new AssetApiClient(fixture.HttpProviders, Endpoint, new MetadataApiClient(fixture.HttpProviders, Endpoint));
        var inTrees = new FilterMetadataRequest { Category = new FilterCategoryRequest { Guids = trees } };

        var filtered = await assets.FilterAsync(inTrees);
        // Stool is under Chairs, so only the two trees match, in upload order.
        Assert.Equal(["Oak", "Birch"], filtered.Select(a => a.Name[English]));
        // Birch was the second request, so its thumbnail is [1, 0xFF].
        Assert.Equal(birch.Thumbnail, filtered.Last().Thumbnail);

        // Page 1 of size 1 yields Birch, the second match, so pages count from zero.
        var page = await assets.PageAsync(inTrees, new PageOptions { Page = 1, PageSize = 1 });
        Assert.Equal(2, page.TotalCount);
        Assert.Equal(birch.Guid, Assert.Single(page.Values).Guid);

        // "BIRC" finds "Birch", so the name filter ignores case.
        Assert.Equal(birch.Guid, Assert.Single(await assets.GetKeysAsync(new FilterMetadataRequest { Name = "BIRC", Category = inTrees.Category })));
        var read = await assets.GetAsync(birch.Guid);
        // Birch has index 1, so its single outline point has X = 1 + 1 = 2.
        Assert.Equal(2f, read.Outline.Points.Single().X);
        // The variants are the ones the asset's render data package defines.
        Assert.Equal(["Birch 1", "Birch 2"], read.Variants.OrderBy(v => v.Order).Select(v => v.Name[English]));

        var query = await assets.QueryAsync(new QueryMetadataRequest { Category = inTrees.Category, PageSize = 1 });
        // CategoryHits counts both matches although the page size limits Values to one.
        Assert.Equal(2, query.CategoryHits[trees]);
        Assert.Single(query.Values);
    }

    [Fact]
    public async Task TheLegacyClientsListTheSameCategoriesAndAssets()
    {
        var (trees, birch) = await SeedAsync();

        var categories = await new AssetCategoryClient(fixture.HttpProvider, Endpoint).GetAllCategoriesAsync(English);
        Assert.Equal("Trees", categories.Single(c => c.Identifier == trees).Name);

        var metadata = await new AssetClient(fixture.HttpProvider, Endpoint).GetMetadataAsync(birch.Guid, English);
        Assert.Equal("Birch", metadata.Name);
        Assert.Equal(trees, metadata.Category);
        Assert.Equal(birch.Thumbnail, metadata.Thumbnail);
    }

    [Fact]
    public async Task WritesWithoutSignInAreRefused()
    {
        // Other tests in the collection sign in again through SeedAsync, so clearing the token
        // here does not affect them.
        fixture.Authentication.ClearAuthenticationToken();
        var categories = new CategoryApiClient(fixture.HttpProviders, Endpoint);

        var error = await Assert.ThrowsAsync<ApiClientException>(() => categories.EnsureAsync(new EnsureCategoryRequest { Name = Named("Lamps") }));
        Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
    }

    /// <summary>
    /// Signs in, then stores a "Trees" category with Oak and Birch and a "Chairs" category with a Stool.
    /// </summary>
    private async Task<(Guid Trees, EnsureAssetRequest Birch)> SeedAsync()
    {
        // Signed in first since another test may have cleared the token.
        await fixture.Authentication.AuthenticateAsync(StandInFixture.User, StandInFixture.Password);
        var categories = new CategoryApiClient(fixture.HttpProviders, Endpoint);
        var trees = await categories.EnsureAsync(new EnsureCategoryRequest { Name = Named("Trees") });
        var chairs = await categories.EnsureAsync(new EnsureCategoryRequest { Name = Named("Chairs") });
        // A range upload is keyed by the requests' Guids, so they are set here.
        var requests = new[] { ("Oak", trees), ("Birch", trees), ("Stool", chairs) }.Select((asset, i) => new EnsureAssetRequest
        {
            Guid = Guid.NewGuid(),
            Name = Named(asset.Item1),
            CategoryGuid = asset.Item2.Guid,
            Thumbnail = [(byte)i, 0xFF],
            Outline = new AssetGeometryDto { Points = [new VectorDto(i + 1, 0, 0)], Indices = [0] }
        }).ToList();
        // Set after building the list because Package names its definition entry from each
        // request's Guid.
        requests.ForEach(r => r.RenderData = Package(r.Guid, $"{r.Name[English]} 1", $"{r.Name[English]} 2"));
        var assets = new AssetApiClient(fixture.HttpProviders, Endpoint, new MetadataApiClient(fixture.HttpProviders, Endpoint));
        await assets.EnsureRangeAsync(requests);
        // Index 1 is Birch.
        return (trees.Guid, requests[1]);
    }

    /// <summary>
    /// A render data package as the asset editor writes one: a zip archive holding the asset's definition.
    /// </summary>
    internal static byte[] Package(Guid asset, params string[] variants)
    {
        // The archive is disposed at the end of the inner block, before ToArray, so the returned
        // bytes hold the finished zip.
        using var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
        using (var definition = archive.CreateEntry(AssetPackageSerializer.GetAssetDefinitionFilename(asset)).Open())
        {
            // Both buffer view indices point at the first view.
            AssetFormatSerializer.Serialize(new Asset { Variants = variants.Select(name => new AssetVariant
            {
                Name = name, Id = Guid.NewGuid(), PlaceholderMesh = new AssetPlaceholderMesh { VerticesBufferViewIndex = 0, IndicesBufferViewIndex = 0 }
            }).ToArray() }, definition);
        }

        return zip.ToArray();
    }

    /// <summary>
    /// Only an en-US translation is set; the asserts read names with the same culture.
    /// </summary>
    private static LocalizedString Named(string name)
    {
        var localized = new LocalizedString();
        localized.SetTranslation(English, name);
        return localized;
    }
}
