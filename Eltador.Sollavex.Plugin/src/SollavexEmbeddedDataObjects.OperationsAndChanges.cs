using System;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Async;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;

namespace Eltador.Sollavex.Plugin
{
    public partial class SollavexEmbeddedDataObjects
    {
        /// <summary>
        /// Only the last operation per identifier counts and a reset deletes every stored entry first; each remaining
        /// operation is stored or deleted as StoreDataAsync / DeleteDataAsync do it.
        /// </summary>
        public async Task ExecuteOperationsAsync(ICadDocument document, CadEmbeddedDataOperation[] operations)
        {
            var current = await _cadDispatcher.InvokeAsync(document, () => _dataCache[document].Keys.Select(id => id.ToDataObjectId(document)).ToArray());

            foreach (var operation in CadEmbeddedDataOperationsUtils.GetEffectiveOperations(current, operations))
            {
                switch (operation)
                {
                    case SetEmbeddedDataOperation set:
                        await StoreDataAsync(document, set.DataObject);
                        break;
                    case DeleteEmbeddedDataOperation delete:
                        await DeleteDataAsync(document, delete.Identifier);
                        break;
                }
            }
        }

        /// <summary>
        /// An edit (undo, redo) or a worksharing refresh may have changed the stored entries of the active document:
        /// its caches are read again from the host and the differences are reported.
        /// </summary>
        private void OnPossibleChange(object sender, EventArgs e)
        {
            var document = _documents.ActiveDocument;
            if (document == null || !_dataCache.TryGetValue(document, out var before))
            {
                return;
            }

            LoadEmbeddedData(document);
            var after = _dataCache[document];

            var added = after.Where(x => !before.ContainsKey(x.Key)).Select(x => new DataObject(x.Key.ToDataObjectId(document), x.Value)).ToArray();
            var modified = after.Where(x => before.TryGetValue(x.Key, out var value) && value != x.Value).Select(x => new DataObject(x.Key.ToDataObjectId(document), x.Value)).ToArray();
            var removed = before.Keys.Where(id => !after.ContainsKey(id)).Select(id => id.ToDataObjectId(document)).ToArray();

            if (added.Length > 0 || modified.Length > 0 || removed.Length > 0)
            {
                DataObjectsModified.InvokeAndCatchAsync(this, new DataObjectsModifiedEventArgs(document, added, modified, removed), _logger)
                    .FireAndForget(exception => _logger.LogException(exception));
            }
        }
    }
}
