/*
 * Holds an asset's default name and description text, keyed by a Guid.
 */
namespace Eltador.AssetManagement {
    using System;

    public class DefaultAssetLocalizationDto {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
