using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eltador
{
    /// <summary>
    /// Named payloads embedded in one CAD document, each stored under its own id.
    /// </summary>
    public interface IEmbeddedDataProvider<TPayload>
    {
        Eltador.Cad.Documents.ICadDocument Document { get; }

        IReadOnlyCollection<EmbeddedMetadata> AllMetadata { get; }

        Task SetAsync(Guid id, EmbeddedData<TPayload> payload);

        Task DeleteAsync(Guid id);

        Task RenameAsync(Guid id, string newName);

        bool TryGetPayload(Guid id, out EmbeddedData<TPayload> payload);

        bool ContainsName(string name);

        bool ContainsId(Guid id);
    }
}
