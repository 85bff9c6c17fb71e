/*
 * Holds the import parameters, a 4×4 transformation matrix and the visibility of a site model,
 * with value-based equality, copying and a readable string form. Equality and hashing compare the
 * EqualityContract type first and then each of the three fields, so a derived type that overrides
 * the contract never equals a base instance. ToString asks the virtual PrintMembers to write the
 * fields, and Clone uses the protected copy constructor; derived types can extend both.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GlmSharp;
using JetBrains.Annotations;
using Eltador.SiteModels.Serialization;
using Newtonsoft.Json;
namespace Eltador.SiteModels {
    [Serializable]
    public class SiteModelConfiguration : IEquatable<SiteModelConfiguration> {
        private SiteModelImportParameters _importParameters;
        private mat4 _transformation;
        private SiteModelVisibility _visibility;
        /// <summary>
        /// Copies field by field. SiteModelImportParameters is a class, so the copy and the
        /// original share one import-parameters object, and changing its properties through either
        /// one shows in both.
        /// </summary>
        protected SiteModelConfiguration([NotNull] SiteModelConfiguration original) {
            _importParameters = original._importParameters;
            _transformation = original._transformation;
            _visibility = original._visibility;
        }

        /// <summary>
        /// Only the transformation gets a value here: the identity matrix. ImportParameters stays
        /// null and Visibility keeps its default.
        /// </summary>
        public SiteModelConfiguration() {
            _transformation = mat4.Identity;
        }

        [NotNull]
        protected virtual Type EqualityContract => typeof(SiteModelConfiguration);

        public SiteModelImportParameters ImportParameters {
            get { return _importParameters; }
            set { _importParameters = value; }
        }

        /// <summary>
        /// The matrix is read and written with Matrix4x4JsonConverter when serialized through
        /// Newtonsoft.Json.
        /// </summary>
        [JsonConverter(typeof(Matrix4x4JsonConverter))]
        public mat4 Transformation {
            get { return _transformation; }
            set { _transformation = value; }
        }

        public SiteModelVisibility Visibility {
            get { return _visibility; }
            set { _visibility = value; }
        }

        [NotNull]
        public override string ToString() {
            var builder = new StringBuilder();
            builder.Append(nameof(SiteModelConfiguration));
            builder.Append(" { ");
            // PrintMembers returns true here, so the result looks like "SiteModelConfiguration {
            // ImportParameters = …, Transformation = …, Visibility = … }". An override returning
            // false gives "SiteModelConfiguration { }". A null ImportParameters appends nothing
            // after " = ".
            if (PrintMembers(builder)) {
                builder.Append(' ');
            }
            builder.Append("}");
            return builder.ToString();
        }

        protected virtual bool PrintMembers([NotNull] StringBuilder builder) {
            builder.Append(nameof(ImportParameters));
            builder.Append(" = ");
            builder.Append(ImportParameters);
            builder.Append(", ");
            builder.Append(nameof(Transformation));
            builder.Append(" = ");
            builder.Append(Transformation);
            builder.Append(", ");
            builder.Append(nameof(Visibility));
            builder.Append(" = ");
            builder.Append(Visibility);
            return true;
        }

        [Pure]
        public static bool operator !=([CanBeNull] SiteModelConfiguration left, [CanBeNull] SiteModelConfiguration right) {
            return !(left == right);
        }

        [Pure]
        public static bool operator ==([CanBeNull] SiteModelConfiguration left, [CanBeNull] SiteModelConfiguration right) {
            // Two nulls compare equal through ReferenceEquals, and a null left side with a
            // non-null right side gives false without a call, so Equals is never called on null.
            return ReferenceEquals(left, right) || !ReferenceEquals(left, null) && left.Equals(right);
        }

        [Pure]
        public override int GetHashCode() {
            // Overflow in the multiply-and-add chain wraps instead of throwing. Because the fields
            // are mutable, an instance used as a dictionary or set key must not change while
            // stored there.
            unchecked {
                var hashCode = EqualityComparer<Type>.Default.GetHashCode(EqualityContract);
                hashCode = (hashCode * -1521134295) + EqualityComparer<SiteModelImportParameters>.Default.GetHashCode(_importParameters);
                hashCode = (hashCode * -1521134295) + EqualityComparer<mat4>.Default.GetHashCode(_transformation);
                hashCode = (hashCode * -1521134295) + EqualityComparer<SiteModelVisibility>.Default.GetHashCode(_visibility);
                return hashCode;
            }
        }

        [Pure]
        public override bool Equals(object obj) {
            return Equals(obj as SiteModelConfiguration);
        }

        [Pure]
        public virtual bool Equals(SiteModelConfiguration other) {
            // The contract check comes before the field comparisons, so a derived type with extra
            // fields cannot be equal to a base instance that happens to share these three values.
            return ReferenceEquals(this, other) ||
                   !ReferenceEquals(other, null) &&
                   EqualityContract == other.EqualityContract &&
                   EqualityComparer<SiteModelImportParameters>.Default.Equals(_importParameters, other._importParameters) &&
                   EqualityComparer<mat4>.Default.Equals(_transformation, other._transformation) &&
                   EqualityComparer<SiteModelVisibility>.Default.Equals(_visibility, other._visibility);
        }

        [NotNull]
        public virtual SiteModelConfiguration Clone() {
            return new SiteModelConfiguration(this);
        }
    }
}
