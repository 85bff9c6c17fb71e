using System;

namespace Eltador.Assets
{
    /// <summary>
    /// The queryable part of an <see cref="AssetDefinition"/>: its id, name, category and tags,
    /// without the preview image and outline.
    /// </summary>
    public class AssetDefinitionHead
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Category { get; set; }

        public string[] Tags { get; set; }
    }
}
