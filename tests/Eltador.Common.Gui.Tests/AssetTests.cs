using Eltador.Cad.Assets;
using Eltador.Gui.Assets;
using Xunit;

namespace Eltador.Common.Gui.Tests;

/// <summary>
/// The asset library's filter keeps the checked tags of one source: the active tags follow the check boxes, a tag
/// the filter does not know yet is taken over as a copy, and clearing all tags re-runs the query once, not per tag.
/// </summary>
public class AssetTests
{
    [Fact]
    public void TheFilterFollowsItsTagsAndClearsThemInOneChange()
    {
        var filter = new AssetLibraryFilterState(AssetSourceType.Remote);
        var activeTagChanges = 0;
        filter.PropertyChanged += (sender, e) => activeTagChanges += e.PropertyName == nameof(AssetLibraryFilterState.ActiveTags) ? 1 : 0;
        var wood = new TagState(new QueryGroupSnapshot { Id = Guid.NewGuid(), Name = "Wood" }) { IsChecked = true };
        var metal = new TagState(new QueryGroupSnapshot { Id = Guid.NewGuid(), Name = "Metal" }) { IsChecked = true };

        filter.AddOrUpdateTag(wood);
        filter.AddOrUpdateTag(metal);
        Assert.Equal(new[] { wood.Snapshot.Id, metal.Snapshot.Id }, filter.ActiveTags);
        Assert.DoesNotContain(wood, filter.Tags);

        filter.AddOrUpdateTag(new TagState(wood.Snapshot) { IsChecked = false });
        Assert.Equal(new[] { metal.Snapshot.Id }, filter.ActiveTags);
        Assert.Equal(2, filter.Tags.Count);

        activeTagChanges = 0;
        filter.ClearTags();
        Assert.Empty(filter.ActiveTags);
        Assert.Equal(1, activeTagChanges);
    }
}
