using Xunit;
using Eltador.EltadorViews;

namespace Eltador.Core.Tests;

public class CollaborationTests
{

    private static readonly ILogger Logger = new EmptyLogger();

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
