using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Async;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;

namespace Eltador;

public static class CadEmbeddedDataOperationsUtils
{
    public static CadEmbeddedDataOperation[] GetEffectiveOperations(DataObjectIdentifier[] currentIdentifiers, CadEmbeddedDataOperation[] operations)
    {
        // Everything before the last reset is superseded by it. With no reset, the index is -1 and
        // the whole batch is kept.
        var lastResetOperationIndex = Array.FindLastIndex(operations, x => x is ResetEmbeddedDataOperation);
        IEnumerable<CadEmbeddedDataOperation> filteredOperations;
        if (lastResetOperationIndex >= 0)
        {
            // A reset becomes one delete per currently known identifier, followed by the
            // operations after the reset. A write after the reset then wins over its delete in the
            // grouping below.
            filteredOperations = currentIdentifiers
                .Select(x => new DeleteEmbeddedDataOperation { Identifier = x }).Concat(operations.Skip(lastResetOperationIndex + 1));
        }
        else
        {
            filteredOperations = operations;
        }
        
        // In a batch operation, only the last write for each object
        // is relevant.
        // Deleting an object simply overwrites the type and serialized
        // object with generic info.
        // This means that the last write for every object is relevant,
        // and can be determined by iterating over the operations in reverse.
        // Since a delete operation overrides a previous write, those can be
        // used in-place. But any previous write operations for that
        // object ID have to go.
        // Avoiding writes of obsolete objects is important, because otherwise
        // all their references would be resolved, reloaded and renewed, when in
        // fact they aren't needed in their final state at all.

        DataObjectIdentifier GetIdentifier(CadEmbeddedDataOperation operation)
        {
            return operation switch
            {
                SetEmbeddedDataOperation setOperation => setOperation.DataObject.Identifier,
                DeleteEmbeddedDataOperation deleteOperation => deleteOperation.Identifier,
                _ => throw new ArgumentOutOfRangeException(nameof(operation))
            };
        }
        // GroupBy keeps the groups in order of each identifier's first appearance, and Last picks
        // the final operation for that identifier. For example, set A, set B, delete A gives
        // delete A, set B.
        return
            filteredOperations
                .GroupBy(GetIdentifier)
                .Select(x => x.Last())
                .ToArray();
    }

    public static bool InvokeDataObjectsModified(
        ICadDocument document,
        DataObject[] added,
        DataObject[] modified,
        DataObjectIdentifier[] removed,
        ISynchronizedEventQueue eventQueue,
        EventHandler<DataObjectsModifiedEventArgs>? dataObjectsModified,
        ICadEmbeddedDataObjects cadEmbeddedDataObjects)
    {
        // An empty change set raises no event, and false tells the caller nothing was sent.
        if (added.Length == 0 && modified.Length == 0 && removed.Length == 0)
        {
            return false;
        }

        var changes = new DataObjectsModifiedEventArgs(document, added, modified, removed);

        // The handler may be null. The queue is handed the sender, so the event is raised from the
        // embedded-data objects rather than from this helper.
        eventQueue.Invoke(dataObjectsModified, cadEmbeddedDataObjects, changes);
        return true;
    }
}
