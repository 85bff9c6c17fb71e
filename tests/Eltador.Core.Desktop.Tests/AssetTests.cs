using System.Globalization;
using System.IO.Compression;
using System.Net.Http;
using Eltador.Account;
using Eltador.Account.Authentication;
using Eltador.Account.Client;
using Eltador.AssetDeployment;
using Eltador.AssetDeployment.Clients;
using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.AssetDeployment.Dtos.Categories;
using Eltador.AssetDeployment.Dtos.Tags;
using Eltador.AssetDeployment.Dtos.Variants;
using Eltador.Assets;
using Eltador.Assets.Placement;
using Eltador.AssetsModernApi;
using Eltador.Authentication;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.FileFormats.AssetFormat;
using Eltador.FileFormats.AssetFormat.Serialization;
using Eltador.FileSystem;
using Eltador.License;
using Eltador.License.Dto;
using Eltador.Localization.Dto;
using Eltador.Network;
using EltadorWebServices;
using Newtonsoft.Json;
using Eltador.Core.Tests;
using Xunit;
using static Eltador.EltadorSettings.Setting;

namespace Eltador.Core.Desktop.Tests;

/// <summary>
/// The asset library read through the settings: the offline index behind the package loader, the offline catalogue, and
/// the query of the asset service (the web-services stand-in, filled through the asset clients).
/// </summary>
public class AssetTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("assets").FullName;
    private readonly NativeFileSystemProvider _fs = new(new EmptyLogger());

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Settings are stored in the test directory, which is also the offline asset directory; they
    /// are initialised before any value is set.
    /// </summary>
    private SettingsDataProvider Settings(bool useOffline)
    {
        var settings = new SettingsDataProvider(new SettingsSerializer(new EmptyLogger()), _fs, new EmptyLogger(), _dir);
        settings.InitializeSettings();
        settings.CurrentSettingsData.SetValue<OfflineAssetsDirectory, string>(_dir);
        settings.CurrentSettingsData.SetValue<UseOfflineAssets, bool>(useOffline);
        return settings;
    }

    [Fact]
    public void OfflineIndexFindsDefinitionsOnlyWhileOfflineAssetsAreOn()
    {
        Guid id = Guid.NewGuid();
        Directory.CreateDirectory(Path.Combine(_dir, "Sofa"));
        // The index takes the asset id from the "{id}_definition.json" file name.
        File.WriteAllText(Path.Combine(_dir, "Sofa", $"{id}_definition.json"), $"{{\"Id\":\"{id}\",\"Name\":\"Sofa\"}}");
        // A definition file whose name holds no GUID must not disturb the index.
        File.WriteAllText(Path.Combine(_dir, "Sofa", "notes_definition.json"), "{}");

        var loader = new FileSystemAssetPackageLoader(new FileSystemAssetFileProvider(_fs, new OfflineAssetIndex(Settings(true), _fs, new AssetDefinitionParser(null))));
        Guid missing = Guid.NewGuid();
        // The id asked for twice is loaded once, and the unknown id is reported as failed.
        AssetLoadingResult result = loader.LoadPackages([id, missing, id]);
        Assert.Equal([id], result.LoadedAssetIds);
        Assert.Equal([missing], result.FailedAssetIds);

        // Offline assets switched off: the same files are there, but the index is inactive and the
        // id fails.
        var off = new OfflineAssetIndex(Settings(false), _fs, new AssetDefinitionParser(null));
        Assert.False(off.IsActive);
        Assert.Equal([id], new FileSystemAssetPackageLoader(new FileSystemAssetFileProvider(_fs, off)).LoadPackages([id]).FailedAssetIds);
    }

    [Fact]
    public void OfflineCatalogueIsReadUnlessTheDirectoryHoldsLegacyDefinitions()
    {
        SettingsDataProvider settings = Settings(true);
        var factory = new LocalAssetSourceFactory(settings, _fs, new Languages());
        var state = new AssetLibrarySourceState(settings, factory);
        AssetResponse lamp = Asset(Guid.NewGuid(), ("Lamp", Guid.Empty));
        // The offline catalogue is a JSON array of asset responses.
        File.WriteAllText(Path.Combine(_dir, LocalAssetSourceFactory.MetadataFileName), JsonConvert.SerializeObject(new[] { lamp }));

        Assert.False(state.UseLegacyOfflineAssets);
        // The text "lamp" finds the variant named "Lamp", so the query ignores case.
        Assert.Equal([lamp.Variants.Single().Guid], factory.FromOfflineAssets().Query("lamp", null, null, null, false).AssetMetadata.SelectMany(a => a.Variants).Select(v => v.Guid));

        File.Delete(Path.Combine(_dir, LocalAssetSourceFactory.MetadataFileName));
        // A legacy definition file with no catalogue beside it switches the state to legacy, and
        // the offline catalogue then yields nothing.
        File.WriteAllText(Path.Combine(_dir, $"{Guid.NewGuid()}_definition.json"), "{}");
        Assert.True(state.UseLegacyOfflineAssets);
        Assert.Empty(factory.FromOfflineAssets().Query(null, null, null, null, true).AssetMetadata);
    }

    [Fact]
    public async Task AssetsAreQueriedByCategoryAndTagWithTheVariantsOfTheirPackages()
    {
        await using var server = StandInServer.Create(["--urls", "http://127.0.0.1:0"]);
        await server.StartAsync();
        IWebServiceEndpoint Endpoint(string local) => new ServerEndpoint(new Uri(new Uri(server.Urls.First()), new Uri(local).PathAndQuery));
        using (var client = new HttpClient())
        {
            await client.PostAsync(new Uri(new Uri(server.Urls.First()), "test/users"), new StringContent("""{"Username":"u","Password":"p"}"""));
        }

        var http = new HttpProvider(new NoProxy());
        var authentication = new AuthenticationManager(new AccountClient(http, Endpoint(AccountWebServiceOptions.Endpoint.Local)));
        await authentication.AuthenticateAsync("u", "p");
        var clients = new HttpProviders(http, new TokenAuthenticateHttpProvider(http, authentication));
        var endpoint = Endpoint(AssetDeploymentWebServiceOptions.Endpoint.Local);
        var categoryClient = new CategoryApiClient(clients, endpoint);
        var tagClient = new TagApiClient(clients, endpoint);
        var assetClient = new AssetApiClient(clients, endpoint, new MetadataApiClient(clients, endpoint));
        Guid trees = (await categoryClient.EnsureAsync(new EnsureCategoryRequest { Name = Text("Trees") })).Guid;
        Guid chairs = (await categoryClient.EnsureAsync(new EnsureCategoryRequest { Name = Text("Chairs") })).Guid;
        Guid wood = (await tagClient.EnsureAsync(new EnsureTagRequest { Name = Text("Wood") })).Guid;
        // Oak is a tree tagged wood with two variants, Birch a tree without a tag, Stool a chair
        // tagged wood, so trees with wood match only Oak.
        EnsureAssetRequest[] assets = [Request("Oak", trees, [wood], "Summer", "Autumn"), Request("Birch", trees, [], "Default"), Request("Stool", chairs, [wood], "Default")];
        await assetClient.EnsureRangeAsync(assets);
        var executor = new AssetQueryExecutor(assetClient, new AssetRenderDataApiClient(clients, endpoint), tagClient,
            new CategoryQueryExecutor(categoryClient, http), null, Settings(false), new Languages());

        AssetsModernApi.AssetQueryResult woodTrees = await executor.QueryAsync(null, trees, [wood], null);
        AssetResponse oak = Assert.Single(await woodTrees.GetAllDataAsync());
        Assert.Equal(["Summer", "Autumn"], oak.Variants.Select(v => executor.GetDisplayString(v.Name)));
        // Counts the variants of the matching assets: Oak's two.
        Assert.Equal(2, woodTrees.VariantCount);
        // Every category that the other filters leave is offered, the chosen one and the others.
        Assert.Equal(new Dictionary<Guid, int> { [trees] = 1, [chairs] = 1 }, woodTrees.CategoryHits);

        // A chosen variant leads the renderer to its asset's package.
        Guid autumn = oak.Variants.Last().Guid;
        AssetRenderDataResponse renderData = Assert.Single(await executor.QueryRendererDataAsync([autumn]));
        Assert.Equal((assets[0].Guid, autumn), (renderData.Guid, renderData.Variants.Single().Guid));
    }

    /// <summary>
    /// An asset with a render data package as the asset editor writes one: the asset's definition of its variants.
    /// </summary>
    private static EnsureAssetRequest Request(string name, Guid category, Guid[] tags, params string[] variants)
    {
        // Thumbnail and outline hold the least content the request takes.
        var request = new EnsureAssetRequest { Guid = Guid.NewGuid(), Name = Text(name), CategoryGuid = category, TagGuids = tags, Thumbnail = [1], Outline = new() };
        var definition = new Asset
        {
            Variants = variants.Select(v => new AssetVariant { Name = v, Id = Guid.NewGuid(), PlaceholderMesh = new AssetPlaceholderMesh { VerticesBufferViewIndex = 0, IndicesBufferViewIndex = 0 } }).ToArray()
        };
        using var zip = new MemoryStream();
        // The archive is disposed before zip.ToArray so the zip is complete.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
        {
            AssetPackageSerializer.Serialize(new AssetPackage { Id = request.Guid, AssetDefinition = definition, Buffers = [], MaterialPackages = [] },
                entry => archive.CreateEntry(entry).Open());
        }

        request.RenderData = zip.ToArray();
        return request;
    }

    /// <summary>
    /// English only, the one language the Languages fake supports.
    /// </summary>
    private static LocalizedString Text(string english) => new([new(CultureInfo.GetCultureInfo("en"), english)]);

    private static AssetResponse Asset(Guid category, params (string Name, Guid Tag)[] variants)
    {
        Guid id = Guid.NewGuid();
        // Guid.Empty stands for "no tag" and leaves TagGuids null.
        return new AssetResponse
        {
            Guid = id,
            CategoryGuid = category,
            Variants = variants.Select(v => new VariantResponse
            {
                Guid = Guid.NewGuid(), AssetGuid = id, Name = Text(v.Name),
                TagGuids = v.Tag == Guid.Empty ? null : [v.Tag]
            }).ToList()
        };
    }

    private sealed class ServerEndpoint(Uri uri) : IWebServiceEndpoint
    {
        public Uri Uri => uri;
    }

    private sealed class NoProxy : IWebProxyProvider
    {
        public event EventHandler ProxyChanged;

        public System.Net.IWebProxy GetProxy(Uri requestUri = null) => null;
    }

    /// <summary>
    /// English is the only supported language, and switching language does nothing.
    /// </summary>
    private class Languages : ILanguagesProvider
    {
        public IReadOnlyCollection<CultureInfo> SupportedLanguages => [ActiveLanguage];
        public CultureInfo ActiveLanguage => CultureInfo.GetCultureInfo("en");
        public CultureInfo AssemblyDefaultLanguage => ActiveLanguage;
        public void SetActiveLanguage(string languageCode) { }
    }
}
