using System.Text;
using Eltador.Cad.Documents;
using Eltador.Network;
using Eltador.SiteContext;
using Eltador.SiteContext.DataTypes;
using Eltador.SiteContext.Elevation;
using Eltador.SiteContext.Geocoding;
using Eltador.SiteContext.OpenStreetMap;
using GlmSharp;
using EltadorWebServices;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Eltador.Core.Tests;

/// <summary>
/// Site context import with 027's map client pointed at the web-services stand-in by the outside-services setting, and
/// the site context embedded in a document whose embedded data is held in memory.
/// </summary>
[Collection(OutsideServicesCollection.Name)]
public class SiteContextTests : IAsyncLifetime
{
    private static readonly ILogger Logger = new EmptyLogger();
    private static readonly HttpClient Client = new();
    private WebApplication _server;
    private Uri _address;

    public async Task InitializeAsync()
    {
        _server = StandInServer.Create(["--urls", "http://127.0.0.1:0"]);
        await _server.StartAsync();
        _address = new Uri(_server.Urls.First());
        Environment.SetEnvironmentVariable(OutsideServices.LocalServerVariable, _server.Urls.First());
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();

    /// <summary>
    /// The import as SiteContextController.ImportSiteContextAsync runs it; the controller itself only compiles here,
    /// since its import parameters hold a WPF Size.
    /// </summary>
    [Fact]
    public async Task SiteModelBuiltFromTheMapDataIsStoredInTheDocumentAndReadBack()
    {
        await PostAsync("/sitecontext/osm", House(46.5, 9.0), "application/xml");
        var bounds = new BoundingBox(new GeocodingPoint(46.5, 9.0), new dvec2(200, 200), 0);
        List<SiteContextPseudo3dData> pseudo3dData = await new InstancedSiteContextProvider(new HttpProvider(new NoProxy()), Logger)
            .GetSiteContextInstancesAsync(new MapImportConfiguration { BoundingBox = bounds, GeometrySelection = GeometrySelections.Buildings, Location = new GeocodingPoint(46.5, 9.0) });
        var noElevation = new ElevationData { Points = [], TriangleIndices = [] };
        SiteContext3dData[] model = new SiteContextBuilder(noElevation, bounds).Build3dModel(pseudo3dData);
        var storage = new SiteContextStorage(new MemoryEmbeddedData(), Logger);
        ICadDocument document = new Document();

        await storage.SiteContextData.StoreDataAsync(document, new SiteContextData { Models = model, ElevationData = noElevation });

        Assert.True(storage.SiteContextData.TryGetStoredData(document, out SiteContextData stored));
        SiteContext3dData house = Assert.Single(stored.Models);
        // The metadata reads back equal, so stored visibility settings still find the house.
        Assert.Equal(model[0].MetaData, house.MetaData);
        // Three levels of 2.5 m under a flat roof, on flat ground.
        Assert.Equal(7.5, house.Meshes.SelectMany(m => m.Points).Max(p => p.z), 6);
        Assert.IsType<SiteContextWallMaterial>(house.Meshes[0].Material);
        await storage.SiteContextData.DeleteDataAsync(document);
        Assert.False(storage.SiteContextData.TryGetStoredData(document, out _));
    }

    [Fact]
    public void HiddenItemsFollowCategoryStreetGroupAndExplicitEntries()
    {
        var shop = new SiteContextBuildingMetaData { Id = 1, Street = "Marktgasse" };
        var unnamed = new SiteContextBuildingMetaData { Id = 2 };
        var street = new SiteContextStreetMetaData { Id = 3 };
        SiteContextMetaData[] all = [shop, unnamed, street];

        Assert.Equal([unnamed], SiteContextVisibilityEvaluator.GetHiddenItems(all, new SiteContextVisibility { AreUnknownBuildingsHidden = true }));
        Assert.Equal([shop], SiteContextVisibilityEvaluator.GetHiddenItems(all, new SiteContextVisibility { HiddenBuildingGroups = ["Marktgasse"] }));
        var explicitStreet = new SiteContextVisibility { AreBuildingsHidden = true, HiddenElements = [new SiteContextMetaDataKey(3, SiteContextMetaDataType.Streets)] };
        Assert.Equal(all, SiteContextVisibilityEvaluator.GetHiddenItems(all, explicitStreet));
        Assert.Equal([street], SiteContextVisibilityEvaluator.GetExplicitlyHiddenItems(all, explicitStreet));
    }

    private async Task PostAsync(string path, string body, string mediaType)
    {
        using var content = new StringContent(body, Encoding.UTF8, mediaType);
        using var response = await Client.PostAsync(new Uri(_address, path), content);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// OSM XML of one 10 m square house of three levels on the centre.
    /// </summary>
    private static string House(double latitude, double longitude)
    {
        double north = 5 / 111_200.0, east = 5 / (111_320.0 * Math.Cos(latitude * Math.PI / 180));
        string Node(int id, double lat, double lon) => FormattableString.Invariant($"<node id=\"{id}\" lat=\"{lat}\" lon=\"{lon}\"/>");
        return "<osm version=\"0.6\">"
               + Node(1, latitude - north, longitude - east) + Node(2, latitude - north, longitude + east)
               + Node(3, latitude + north, longitude + east) + Node(4, latitude + north, longitude - east)
               + "<way id=\"7\"><nd ref=\"1\"/><nd ref=\"2\"/><nd ref=\"3\"/><nd ref=\"4\"/><nd ref=\"1\"/>"
               + "<tag k=\"building\" v=\"house\"/><tag k=\"building:levels\" v=\"3\"/><tag k=\"roof:shape\" v=\"flat\"/></way></osm>";
    }
}

/// <summary>
/// The tests that point the outside-services setting (a variable of the whole process) at a server of their own run
/// one after another.
/// </summary>
[CollectionDefinition(Name)]
public sealed class OutsideServicesCollection
{
    public const string Name = "OutsideServices";
}
