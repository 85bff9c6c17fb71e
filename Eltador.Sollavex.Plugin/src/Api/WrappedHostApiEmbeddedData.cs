/*
 * Converts between strings and the host's byte-based embedded data store, keyed by object ids and
 * data object identifiers. Every write goes through Encode and every read through Decode, so null
 * text is stored as empty and a null payload reads as empty. Shared entries also carry metadata: a
 * deletion flag, a timestamp in ticks and an object id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Reads and writes the document's embedded data entries through the host; payloads are UTF-8
    /// text.
    /// </summary>
    public class WrappedHostApiEmbeddedData : IWrappedHostApiEmbeddedData
    {
        private readonly IHostApi _hostApi;

        public WrappedHostApiEmbeddedData(IHostApi hostApi)
        {
            _hostApi = hostApi;
        }

        public Models.DataObjectEntry[] GetAllEntries(EltadorDataTagTypes tagType)
        {
            var entries = new List<Models.DataObjectEntry>();
            _hostApi.ReadAllEmbeddedDataEntries(tagType, entry => entries.Add(entry.Unmarshal()));
            return entries.ToArray();
        }

        public string GetLocal(Guid objectId)
        {
            // The string stays null if the host never calls back. So null means no entry, while an
            // empty string means an entry with no payload.
            string data = null;
            _hostApi.ReadLocalEmbeddedData(objectId, (bytes, _) => data = Decode(bytes));
            return data;
        }

        public string GetShared(Guid objectId)
        {
            string data = null;
            _hostApi.ReadSharedEmbeddedData(objectId, (bytes, _) => data = Decode(bytes));
            return data;
        }

        public void CreateLocal(Models.DataObjectIdentifier id, string data)
        {
            var bytes = Encode(data);
            // The length passed is the byte count, not the character count; for example "é"
            // encodes to 2 bytes.
            _hostApi.CreateLocalEmbeddedData(id.Marshal(), bytes, (nuint)bytes.Length);
        }

        public void CreateShared(Models.DataObjectIdentifier id, string data, DateTime timestamp, bool isDeleted)
        {
            var bytes = Encode(data);
            // A new shared entry passes Guid.Empty where ModifyShared passes the target object id.
            // The timestamp is sent as DateTime.Ticks, which drops the DateTime's Kind.
            var entry = new DataObjectEntry(id.Marshal(), new DataObjectMetadata(isDeleted, timestamp.Ticks, Guid.Empty));
            _hostApi.CreateSharedEmbeddedData(entry, bytes, (nuint)bytes.Length);
        }

        public void ModifyShared(Guid objectId, Models.DataObjectIdentifier id, string data, DateTime timestamp, bool isDeleted)
        {
            var bytes = Encode(data);
            var entry = new DataObjectEntry(id.Marshal(), new DataObjectMetadata(isDeleted, timestamp.Ticks, objectId));
            _hostApi.ModifySharedEmbeddedData(entry, bytes, (nuint)bytes.Length);
        }

        public void DeleteEntry(Guid objectId) => _hostApi.DeleteEmbeddedData(objectId);

        /// <summary>
        /// Null text encodes to zero bytes, so a write never passes a null array to the host.
        /// </summary>
        private static byte[] Encode(string data) => Encoding.UTF8.GetBytes(data ?? string.Empty);

        private static string Decode(byte[] bytes) => bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes);
    }
}
