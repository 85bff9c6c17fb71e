/*
 * Pairs a Guid with a default name, using public fields rather than properties.
 */
namespace Eltador.AssetManagement {
    using System;

    public class DefaultLocalizationDto {
        public Guid Id;
        public string Name;
    }
}
