/*
 * Identifies a preset by a Guid, paired with a mutable display name.
 */
using System;

namespace Eltador.EltadorSettings
{
    public struct PresetReference : IEquatable<PresetReference>
    {
        public Guid Id { get; }
        public string Name { get; set; }

        public PresetReference(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public override bool Equals(object obj) => obj is PresetReference other && this == other;
        public bool Equals(PresetReference other) => this == other;
        public override int GetHashCode() => Id.GetHashCode();

        /// <summary>
        /// Only Id is compared and hashed, so references with the same Id but different names are
        /// equal, and renaming a preset does not change its hash.
        /// </summary>
        public static bool operator ==(PresetReference left, PresetReference right) => left.Id == right.Id;
        public static bool operator !=(PresetReference left, PresetReference right) => !(left == right);
    }
}
