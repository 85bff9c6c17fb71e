/*
 * Declares string-level access to data attached to objects, split into local and shared kinds.
 * Entries are listed by tag type, read and deleted by object Guid, and created or modified with an
 * identifier. Only the shared writes carry a timestamp and a deleted flag.
 */
using System;
using System.Runtime.InteropServices;
using Eltador.Sollavex.Plugin.Models;
using EltadorDataTagTypes = Eltador.Sollavex.Plugin.Api.Marshaling.EltadorDataTagTypes;

namespace Eltador.Sollavex.Plugin.Api;

public interface IEmbeddedDataApi
{
    DataObjectEntry[] GetAllEntries(EltadorDataTagTypes tagType);
    string GetLocal(Guid objectId);
    string GetShared(Guid objectId);

    void CreateLocal(DataObjectIdentifier id, string data);
    void CreateShared(DataObjectIdentifier id, string data, DateTime timestamp, bool isDeleted);
    void ModifyShared(Guid objectId, DataObjectIdentifier id, string data, DateTime timestamp, bool isDeleted);

    void DeleteEntry(Guid objectId);
}
