/*
 * Gathers an asset's identity, texts, classification Guids, placeholder geometry and raw thumbnail
 * bytes into one serializable request. Its reference-typed members default to null.
 */
using System;
using System.Collections.Generic;

namespace Eltador.AssetManagement {
    [Serializable]
    public class AssetUploadCompletionRequest {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid Category { get; set; }
        public IEnumerable<Guid> Tags { get; set; }
        public Guid ContentProvider { get; set; }
        public AssetGeometryDto PlaceholderGeometry { get; set; }
        public byte[] Thumbnail { get; set; }
    }
}
