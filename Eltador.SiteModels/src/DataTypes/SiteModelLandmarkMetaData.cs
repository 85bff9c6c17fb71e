/*
 * A landmark's metadata: a name, per-culture name translations and a LandmarkType enum, on top of
 * the Id held by SiteModelMetaData. ToString, PrintMembers, GetHashCode and Equals each chain to
 * the base first, then add these three fields. As a result, the type, Id, name, translations and
 * landmark type all take part in equality. JSON reading reaches this class through
 * SiteModelMetaDataConverter, which matches MetaDataTypeString. Clone copies field by field
 * through the protected copy constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Eltador.SiteModels.DataTypes
{
    [Serializable]
    public class SiteModelLandmarkMetaData : SiteModelMetaData, IEquatable<SiteModelLandmarkMetaData>
    {
        /// <summary>
        /// The converter's switch compares against this exact string, so renaming it breaks reading
        /// of stored JSON.
        /// </summary>
        public const string MetaDataTypeString = "SiteModelLandmarkMetaData";

        private string                                     m_Name             = null;
        private SequenceEqualsDictionary<CultureInfo, string> m_NameTranslations = null;
        private LandmarkType                               m_LandmarkType;

        protected SiteModelLandmarkMetaData(SiteModelLandmarkMetaData original)
            : base(original)
        {
            m_Name             = original.m_Name;
            // The reference is assigned, not duplicated, so a clone shares the same translations
            // dictionary and an edit through one is seen by the other.
            m_NameTranslations = original.m_NameTranslations;
            m_LandmarkType     = original.m_LandmarkType;
        }
        
        public SiteModelLandmarkMetaData()
        {
        }

        protected override Type EqualityContract
        {
            get => typeof(SiteModelLandmarkMetaData);
        }
        
        public override string MetaDataType => SiteModelLandmarkMetaData.MetaDataTypeString;

        public string Name
        {
            get => m_Name;
            set => m_Name = value;
        }

        public SequenceEqualsDictionary<CultureInfo, string> NameTranslations
        {
            get => m_NameTranslations;
            set => m_NameTranslations = value;
        }

        /// <summary>
        /// StringEnumConverter writes and reads the enum by its member name rather than its numeric
        /// value.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public LandmarkType LandmarkType
        {
            get => m_LandmarkType;
            set => m_LandmarkType = value;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(nameof(SiteModelLandmarkMetaData)).Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// The base writes "Id = ..., MetaDataType = ..." and returns true, so a comma separates it
        /// from this class's fields. A null Name appends nothing, and NameTranslations is printed
        /// through its own ToString.
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append(nameof(Name));
            builder.Append(" = ");
            builder.Append(Name);
            builder.Append(", ");
            builder.Append(nameof(NameTranslations));
            builder.Append(" = ");
            builder.Append(NameTranslations);
            builder.Append(", ");
            builder.Append(nameof(LandmarkType));
            builder.Append(" = ");
            builder.Append(LandmarkType.ToString());
            return true;
        }

        public static bool operator ==(SiteModelLandmarkMetaData left, SiteModelLandmarkMetaData right) => ReferenceEquals(left, right) || (left?.Equals(right) ?? false);
        
        public static bool operator !=(SiteModelLandmarkMetaData left, SiteModelLandmarkMetaData right) => !(left == right);
        
        public override int GetHashCode()
        {
            var hashCode = base.GetHashCode();

            // Each field is folded in with the same multiplier, starting from the base hash of
            // type and Id. This keeps the hash in step with Equals, which compares exactly these
            // values.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(m_Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<SequenceEqualsDictionary<CultureInfo, string>>.Default.GetHashCode(m_NameTranslations);
            hashCode = hashCode * -1521134295 + EqualityComparer<LandmarkType>.Default.GetHashCode(m_LandmarkType);

            return hashCode;
        }
 
        public override bool Equals(object obj) => Equals(obj as SiteModelLandmarkMetaData);

        /// <summary>
        /// Sealed so that a SiteModelMetaData argument of any other subclass goes through the cast
        /// to null and compares false.
        /// </summary>
        public sealed override bool Equals(SiteModelMetaData other) => Equals((object)other);

        public virtual bool Equals(SiteModelLandmarkMetaData other)
        {
            // If other is null, the base call returns false, and the && short-circuits before
            // other.m_Name is read. NameTranslations is compared with its type's own Equals.
            return ReferenceEquals(this, other) || (base.Equals(other as SiteModelMetaData) && EqualityComparer<String>.Default.Equals(this.m_Name, other.m_Name) && EqualityComparer<SequenceEqualsDictionary<CultureInfo, string>>.Default.Equals(this.m_NameTranslations, other.m_NameTranslations) && EqualityComparer<LandmarkType>.Default.Equals(this.m_LandmarkType, other.m_LandmarkType));
        }

        public override SiteModelMetaData Clone() => new SiteModelLandmarkMetaData(this);
    }
}
