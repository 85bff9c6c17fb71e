/*
 * Receives batches of ChangeRecord items through ProcessItems, with Flush as a separate call.
 */
using System.Collections.Generic;

namespace MaterialConversion {
    public interface IListObserver {
        void ProcessItems(IReadOnlyList<ChangeRecord> items);
        void Flush();
    }
}
