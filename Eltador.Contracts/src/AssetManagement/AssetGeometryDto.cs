/*
 * Holds geometry as a sequence of 3D points plus a separate sequence of integers. Both start null,
 * because nothing initialises them.
 */
namespace Eltador.AssetManagement
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class AssetGeometryDto
    {
        public IEnumerable<VectorDto> Points { get; set; }
        public IEnumerable<int> Indices { get; set; }
    }
}
