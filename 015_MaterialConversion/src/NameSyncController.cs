/*
 * Detects renamed data items and passes each rename to the gated scene updater. It keeps a
 * snapshot of the last listed items. A data store change compares the new list with that snapshot
 * by Id. A document change only resets the snapshot, so switching documents reports no renames.
 */
namespace MaterialConversion;

using System.Linq;
using System.Threading.Tasks;

public class NameSyncController
{
    private readonly IDataStore dataStore;

    private readonly GatedSceneUpdater sceneUpdater;

    private System.Collections.Generic.IReadOnlyCollection<DataItem> knownItems = new System.Collections.Generic.List<DataItem>();

    public NameSyncController(IDataStore dataStore, DocumentStore documentStore, GatedSceneUpdater sceneUpdater)
    {
        this.dataStore = dataStore;
        this.sceneUpdater = sceneUpdater;
        this.dataStore.Changed += this.OnDataStoreChanged;
        documentStore.DocumentChanged += this.OnDocumentChanged;
    }

    private void OnDataStoreChanged(object sender, System.EventArgs e)
    {
        var currentItems = this.dataStore.ListItems();
        foreach (var pair in JoinById(this.knownItems, currentItems))
        {
            var current = pair.Item1;
            var previous = pair.Item2;
            this.sceneUpdater.SetName(previous.Name, current.Name);
        }

        // The snapshot is replaced whether or not the updater applied the renames, so a rename the
        // gate refused is not reported again.
        this.knownItems = currentItems;
    }

    internal static System.Collections.Generic.IEnumerable<(DataItem, DataItem)> JoinById(System.Collections.Generic.IEnumerable<DataItem> previousItems, System.Collections.Generic.IEnumerable<DataItem> currentItems)
    {
        var outer = currentItems; 
        var inner = previousItems; 
        // This is an inner join, so items added or removed since the snapshot form no pair. Only
        // pairs whose names differ are kept.
        return outer
            .Join(inner, current => current.Id, previous => previous.Id, (current, previous) => (current, previous))
            .Where(pair => pair.Item1.Name != pair.Item2.Name);
    }

    private Task OnDocumentChanged(object sender, ChangeEventArgs e)
    {
        this.knownItems = this.dataStore.ListItems();
        return Task.FromResult(0);
    }
}
