/*
 * Immutable holder for a named glTF document and its named buffer, each exposed as a read-only
 * list of bytes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Eltador.FileFormats
{
    public class GltfData
    {
        public GltfData(string name, byte[] data, string bufferName, byte[] bufferData) 
        {
            Name = name;
            // ReadOnlyCollection wraps the caller's array rather than copying it, so later writes
            // to that array show through.
            Data = new ReadOnlyCollection<byte>(data);
            BufferName = bufferName;
            BufferData = new ReadOnlyCollection<byte>(bufferData);
        }

        public string Name { get; }

        public IReadOnlyList<byte> Data { get; } 

        public string BufferName { get; }

        public IReadOnlyList<byte> BufferData { get; }
    }
}
