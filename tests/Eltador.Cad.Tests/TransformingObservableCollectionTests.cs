using System.Collections.ObjectModel;
using Eltador.Collections;
using Xunit;

namespace Eltador.Cad.Tests;

public class TransformingObservableCollectionTests
{
    [Fact]
    public void FollowsEveryChangeOfTheSource_AndCleansUpRemovedItems()
    {
        var source = new ObservableCollection<int> { 1, 2, 3 };
        var cleaned = new List<string>();
        var target = TransformingObservableCollection<string, int>.FromSource(source, x => $"#{x}", cleaned.Add);

        source.Add(4);
        source.Move(0, 3);
        source.RemoveAt(0);
        source[0] = 9;

        Assert.Equal(new[] { "#9", "#4", "#1" }, target);
        Assert.Equal(new[] { "#2", "#3" }, cleaned);
    }
}
