/*
 * Immutable pair of embedded id and name, as listed by AllMetadata.
 */
using System;

namespace Eltador
{
    public class EmbeddedMetadata
    {
        public EmbeddedMetadata(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }

        public string Name { get; }
    }
}
