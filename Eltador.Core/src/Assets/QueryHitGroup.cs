using System;

namespace Eltador.Assets
{
    /// <summary>
    /// A category or tag of a query result with the number of items that hit it.
    /// </summary>
    public class QueryHitGroup
    {
        public Guid Identifier { get; init; }

        public string Name { get; init; }

        public int Hits { get; init; }
    }
}
