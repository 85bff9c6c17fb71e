using Xunit;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Collaboration;
using Eltador.Collaboration.Bcf;
using Eltador.EltadorViews;
using Eltador.FileSystem;
using GlmSharp;

namespace Eltador.Core.Tests;

public class CollaborationTests
{
    private sealed class Document : ICadDocument
    {
        public string Name => "Tower";
        public string Filepath => "Tower.cad";
        public bool SupportsEmbeddedData => true;
        public bool IsAccessible => true;
        public bool IsClosed => false;
    }

    /// <summary>
    /// One container of embedded data objects held in memory, keyed by document and identifier.
    /// </summary>
    private sealed class MemoryEmbeddedData : ICadEmbeddedDataObjects, ICadEmbeddedData
    {
        private readonly Dictionary<(ICadDocument, DataObjectIdentifier), DataObject> _objects = new();

        public event EventHandler<DataObjectsModifiedEventArgs> DataObjectsModified;

        public DataObject[] GetAllStoredData(ICadDocument document) =>
            _objects.Where(x => x.Key.Item1 == document).Select(x => x.Value).ToArray();

        public DataObject GetStoredData(ICadDocument document, DataObjectIdentifier identifier) =>
            _objects.GetValueOrDefault((document, identifier));

        public Task ExecuteOperationsAsync(ICadDocument document, CadEmbeddedDataOperation[] operations)
        {
            foreach (var operation in operations)
            {
                if (operation is SetEmbeddedDataOperation set)
                    _objects[(document, set.DataObject.Identifier)] = set.DataObject;
                else if (operation is DeleteEmbeddedDataOperation delete)
                    _objects.Remove((document, delete.Identifier));
            }
            DataObjectsModified?.Invoke(this, new DataObjectsModifiedEventArgs(document, [], [], []));
            return Task.CompletedTask;
        }

        public ICadEmbeddedDataObjects EltadorViews => this;
        public ICadEmbeddedDataObjects VisualSettingPresets => this;
        public ICadEmbeddedDataObjects CollaborationIssues => this;
        public ICadEmbeddedDataObjects SiteContextConfiguration => this;
        public ICadEmbeddedDataObjects SiteContextData => this;
        public ICadEmbeddedDataObjects BuildingPerformance => this;
        public ICadEmbeddedDataObjects RoomDetection => this;
        public ICadEmbeddedDataObjects LightPresets => this;
    }

    private static readonly ILogger Logger = new EmptyLogger();

    private static (IEmbeddedCollaborationIssuesProvider provider, BcfImporterExporter bcf) CreateCollaboration()
    {
        var factory = new EmbeddedCollaborationIssuesProviderFactory(new MemoryEmbeddedData(), new CollaborationIssuesSerializer(), Logger);
        var bcf = new BcfImporterExporter(new CollaborationIssueConverter(), new BcfSerializer(), new NativeFileSystemProvider(Logger), Logger);
        return (factory.CreateForDocument(new Document()), bcf);
    }

    private static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bcf");

    [Fact]
    public async Task ViewDataIsSavedListedAndReadBack()
    {
        var resolver = new TypeNameResolver(new DummyExternalTypeRepositoryProvider());
        resolver.InitializeLocalRepository();
        var factory = new EmbeddedEltadorViewsProviderFactory(new MemoryEmbeddedData(), new EltadorViewsSerializer(resolver), Logger);
        var provider = factory.CreateForDocument(new Document());

        var (id, data) = provider.GetOrCreateEmbeddedData("North");
        data.Payload.FavoriteState = new FavoriteState { IsFavorite = true };
        data.Payload.VisualSettings = new PresetSettingsSource { Identifier = Guid.NewGuid(), Name = "Noon" };
        await provider.SetAsync(id, data);

        Assert.Equal(id, Assert.Single(provider.AllMetadata, m => m.Name == "North").Id);
        Assert.True(provider.TryGetViewData("North", out var stored));
        Assert.Equal((true, "Noon", "North"), (stored.FavoriteState.IsFavorite, stored.VisualSettings.Name, stored.ViewReference.Name));
        Assert.Equal(id, provider.GetOrCreateEmbeddedData("North").Item1);
        Assert.False(provider.TryGetViewData("South", out _));
    }
}
