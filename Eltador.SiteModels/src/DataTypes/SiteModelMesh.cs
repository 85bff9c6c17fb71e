/*
 * A sealed mesh record holding a point array, a triangle index array, a material and a model part
 * number. Equality and hashing mirror each other over these four fields plus a fixed type. The
 * arrays are compared by reference, not content. Clone makes a shallow copy: both arrays and the
 * material object are shared with the original, so a clone equals its source. JSON reading routes
 * Material through SiteModelMaterialConverter to build the right subclass.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GlmSharp;
using Newtonsoft.Json;

namespace Eltador.SiteModels.DataTypes
{
    [Serializable]
    public sealed class SiteModelMesh : IEquatable<SiteModelMesh>
    {
        private dvec3[]            m_Points         = null;
        private Int32[]            m_TriangleIndices = null;
        private SiteModelMaterial m_Material        = null;
        private Int32              m_ModelPart      = 0;
        
        /// <summary>
        /// Assigns references only, so the clone and the original point at the same arrays and
        /// material instance.
        /// </summary>
        private SiteModelMesh(SiteModelMesh original)
        {
            m_Points          = original.m_Points;
            m_TriangleIndices = original.m_TriangleIndices;
            m_Material        = original.m_Material;
            m_ModelPart       = original.m_ModelPart;
        }
        
        public SiteModelMesh()
        {
        }
        
        /// <summary>
        /// Private and constant because the class is sealed, so equality never has a subclass to
        /// tell apart.
        /// </summary>
        private Type EqualityContract => typeof(SiteModelMesh);

        public dvec3[] Points
        {
            get => m_Points;
            set => m_Points = value;
        }
        
        public Int32[] TriangleIndices
        {
            get => m_TriangleIndices;
            set => m_TriangleIndices = value;
        }
        
        /// <summary>
        /// The converter inspects MaterialType to pick the concrete subclass, since the abstract
        /// base cannot be instantiated.
        /// </summary>
        [JsonConverter(typeof(SiteModelMaterialConverter))]
        public SiteModelMaterial Material
        {
            get => m_Material;
            set => m_Material = value;
        }

        /// <summary>
        /// A ModelPart of 0 is left out when written, and a missing property reads back as the
        /// field's initial 0.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Int32 ModelPart
        {
            get => m_ModelPart;
            set => m_ModelPart = value;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(nameof(SiteModelMesh)).Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append(nameof(Points));
            builder.Append(" = ");
            // Appending an array calls its ToString, which prints the array type name, not its
            // elements.
            builder.Append(Points);
            builder.Append(", ");
            builder.Append(nameof(TriangleIndices));
            builder.Append(" = ");
            builder.Append(TriangleIndices);
            builder.Append(", ");
            builder.Append(nameof(SiteModelMesh.Material));
            builder.Append(" = ");
            builder.Append(Material);
            builder.Append(", ");
            builder.Append(nameof(SiteModelMesh.ModelPart));
            builder.Append(" = ");
            builder.Append(ModelPart.ToString());
            return true;
        }

        public static bool operator ==(SiteModelMesh left, SiteModelMesh right) => ReferenceEquals(left, right) || (left?.Equals(right) ?? false);
        
        public static bool operator !=(SiteModelMesh left, SiteModelMesh right) => !(left == right);
        
        public override int GetHashCode()
        {
            var hashCode = EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract);

            // The default comparer for arrays uses reference identity. Two meshes with identical
            // coordinates in separate arrays therefore hash and compare differently.
            hashCode = hashCode * -1521134295 + EqualityComparer<dvec3[]>.Default.GetHashCode(m_Points);
            hashCode = hashCode * -1521134295 + EqualityComparer<int[]>.Default.GetHashCode(m_TriangleIndices);
            hashCode = hashCode * -1521134295 + EqualityComparer<SiteModelMaterial>.Default.GetHashCode(m_Material);
            hashCode = hashCode * -1521134295 + EqualityComparer<Int32>.Default.GetHashCode(m_ModelPart);
            
            return hashCode;
        }
        
        public override bool Equals(object obj) => Equals(obj as SiteModelMesh);

        public bool Equals(SiteModelMesh other)
        {
            // The arrays compare by reference here too. A mesh equals its Clone, but not a mesh
            // rebuilt from the same data into new arrays.
            return ReferenceEquals(this, other) || (other != null && this.EqualityContract == other.EqualityContract && EqualityComparer<dvec3[]>.Default.Equals(this.m_Points, other.m_Points) && EqualityComparer<int[]>.Default.Equals(this.m_TriangleIndices, other.m_TriangleIndices) && EqualityComparer<SiteModelMaterial>.Default.Equals(this.m_Material, other.m_Material) && EqualityComparer<Int32>.Default.Equals(this.m_ModelPart, other.m_ModelPart));
        }

        public SiteModelMesh Clone() => new SiteModelMesh(this);
    }
}
