/*
 * Serializable data holder grouping a Guid identifier, a name and an integer count.
 */
using System;

namespace Eltador.AssetManagement
{
    [Serializable]
    public class IdentifierNameCountDto
    {
        public Guid Identifier { get; set; }
        public string Name { get; set; }
        public int Count { get; set; }
    }
}
