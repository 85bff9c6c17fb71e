/*
 * Carries one localized string value together with its language string and a Guid.
 */
using System;

namespace Eltador.AssetManagement {
    public class LocalizationTargetDto {
        public Guid DbId { get; set; }
        public string Value { get; set; }
        public string Language { get; set; }
    }
}
