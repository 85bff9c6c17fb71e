/*
 * The root of the metadata hierarchy. It holds an Int64 Id and the abstract MetaDataType tag that
 * SiteModelMetaDataConverter switches on. Equality requires both the same EqualityContract type
 * and the same Id. The hash combines those two values the same way. Subclasses extend
 * PrintMembers, GetHashCode and Equals by calling these first.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Eltador.SiteModels.DataTypes
{
    [Serializable]
    public abstract class SiteModelMetaData : IEquatable<SiteModelMetaData>
    {
        public abstract string MetaDataType { get; }
        
        public abstract SiteModelMetaData Clone();

        protected SiteModelMetaData(SiteModelMetaData original)
        {
            // Id lives in this class, so subclasses get it copied by chaining to this constructor.
            Id = original.Id;
        }
        
        protected SiteModelMetaData()
        {
        }

        protected virtual Type EqualityContract
        {
            get => typeof(SiteModelMetaData);
        }

        public Int64 Id
        {
            get;
            set;
        }
        

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(nameof(SiteModelMetaData)).Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// For a landmark with Id 5, this begins "Id = 5, MetaDataType =
        /// SiteModelLandmarkMetaData", and the subclass appends its fields after a comma.
        /// </summary>
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append(nameof(Id));
            builder.Append(" = ");
            builder.Append(Id.ToString());
            builder.Append(", ");
            builder.Append(nameof(MetaDataType));
            builder.Append(" = ");
            builder.Append(MetaDataType);
            return true;
        }

        public static bool operator ==(SiteModelMetaData left, SiteModelMetaData right) => ReferenceEquals(left, right) || (left?.Equals(right) ?? false);
        
        public static bool operator !=(SiteModelMetaData left, SiteModelMetaData right) => !(left == right);

        /// <summary>
        /// Combines type and Id with the same multiplier the subclasses use, so a subclass hash
        /// built on this stays consistent with Equals.
        /// </summary>
        public override int GetHashCode() => EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<Int64>.Default.GetHashCode(Id);

        public override bool Equals(object obj) => Equals(obj as SiteModelMetaData);

        /// <summary>
        /// Objects of different subclasses with the same Id are unequal, because EqualityContract
        /// is checked first.
        /// </summary>
        public virtual bool Equals(SiteModelMetaData other) => ReferenceEquals(this, other) || (other != null && this.EqualityContract == other.EqualityContract && EqualityComparer<Int64>.Default.Equals(Id, other.Id));
    }
}
