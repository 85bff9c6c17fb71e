using Rhino.DocObjects;
using Rhino.Render;

using System;

namespace Eltador.Rhino.Plugin.Materials
{
    /// <summary>
    /// Represents <see cref="Material"/> or <see cref="RenderMaterial"/> unique identification.
    /// </summary>
    public readonly struct RhinoMaterialId : IEquatable<RhinoMaterialId>
    {
        #region Properties

        /// <summary>
        /// CAD-specific material visual unique ID.
        /// </summary>
        public Guid RenderMaterialId { get; init; }

        /// <summary>
        /// CAD-specific material unique ID.
        /// </summary>
        public Guid MaterialId { get; init; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Compares <see cref="RenderMaterialId"/> of input if equal to current <see cref="RhinoMaterialId"/>.
        /// </summary>
        /// <param name="other">Other <see cref="RhinoMaterialId"/> for comparison.</param>
        /// <returns>If input's <see cref="RenderMaterialId"/> is equal with current's returns <see langword="true"/> otherwise <see langword="false"/>.</returns>
        public bool Equals(RhinoMaterialId other)
        {
            // Only RenderMaterialId takes part in equality; MaterialId is ignored. So an id built
            // from a Material and one built from its RenderMaterial compare equal when their
            // render ids match. A default instance equals any id whose RenderMaterialId is
            // Guid.Empty.
            return RenderMaterialId == other.RenderMaterialId;
        }

        /// <summary>
        /// Overrided Equals() to compare type <see cref="RhinoMaterialId"/> input <paramref name="obj"/> with current instance.
        /// </summary>
        /// <param name="obj">Object for comparison.</param>
        /// <returns>If input <paramref name="obj"/> is equal with current <see cref="RhinoMaterialId"/> returns <see langword="true"/> otherwise <see langword="false"/>.</returns>
        public override bool Equals(object obj)
        {
            // Boxed values of other types, and null, give false rather than throwing.
            return
                (obj is RhinoMaterialId id) &&
                Equals(id);
        }

        /// <summary>
        /// Returns hash code obtained from <see cref="RenderMaterialId"/>.
        /// </summary>
        /// <returns>Hash code from <see cref="RenderMaterialId"/>.</returns>
        public override int GetHashCode()
        {
            // The hash must use exactly the fields Equals uses. Adding MaterialId here would make
            // equal ids land in different hash buckets in dictionaries and sets.
            return RenderMaterialId.GetHashCode();
        }

        /// <summary>
        /// Compares if <paramref name="left"/> <see cref="RhinoMaterialId"/> is equal to <paramref name="right"/> <see cref="RhinoMaterialId"/>.
        /// </summary>
        /// <param name="left">First input <see cref="RhinoMaterialId"/>.</param>
        /// <param name="right">Second input <see cref="RhinoMaterialId"/>.</param>
        /// <returns>If <paramref name="left"/> <see cref="RhinoMaterialId"/> is equal to <paramref name="right"/> <see cref="RhinoMaterialId"/> returns <see langword="true"/> otherwise <see langword="false"/>.
        /// </returns>
        public static bool operator ==(RhinoMaterialId left, RhinoMaterialId right)
        {
            // Both operators route through Equals so they keep the same render-id-only rule.
            return left.Equals(right);
        }

        /// <summary>
        /// Compares if <paramref name="left"/> <see cref="RhinoMaterialId"/> is NOT equal to <paramref name="right"/> <see cref="RhinoMaterialId"/>.
        /// </summary>
        /// <param name="left">First input <see cref="RhinoMaterialId"/>.</param>
        /// <param name="right">Second input <see cref="RhinoMaterialId"/>.</param>
        /// <returns>If <paramref name="left"/> <see cref="RhinoMaterialId"/> is NOT equal to <paramref name="right"/> <see cref="RhinoMaterialId"/> returns <see langword="true"/> otherwise <see langword="false"/>.
        /// </returns>
        public static bool operator !=(RhinoMaterialId left, RhinoMaterialId right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Overrided ToString() to return string formatted <see cref="RhinoMaterialId"/>.
        /// </summary>
        /// <returns>String representation of <see cref="RhinoMaterialId"/>.</returns>
        public override string ToString()
        {
            // Guid.Empty marks an id without a document material, such as one made from a
            // RenderMaterial. The output then holds the render id alone.
            if (MaterialId == Guid.Empty)
            {
                return $"{RenderMaterialId}";
            }

            // The format is "<render id> (<material id>)", so the equality key always comes first.
            return $"{RenderMaterialId} ({MaterialId})";
        }

        /// <summary>
        /// Extracts <see cref="Eltador.Rhino.Plugin.Materials.RhinoMaterialId"/> from <see cref="Material"/>.
        /// </summary>
        /// <param name="material">Source CAD <see cref="Material"/>.</param>
        /// <returns>Material converted into <see cref="Eltador.Rhino.Plugin.Materials.RhinoMaterialId"/>.</returns>
        public static RhinoMaterialId From(Material material)
        {
            // Both Guids are taken from the document material, so ToString shows the two-part form
            // unless Material.Id is empty.
            return new RhinoMaterialId
            {
                RenderMaterialId = material.RenderMaterialInstanceId,
                MaterialId = material.Id
            };
        }

        /// <summary>
        /// Extracts <see cref="Eltador.Rhino.Plugin.Materials.RhinoMaterialId"/> from <see cref="RenderMaterial"/>.
        /// </summary>
        /// <param name="material">Source CAD <see cref="RenderMaterial"/>.</param>
        /// <returns>Rendering Material converted into <see cref="Eltador.Rhino.Plugin.Materials.RhinoMaterialId"/>.</returns>
        public static RhinoMaterialId From(RenderMaterial material)
        {
            // MaterialId stays Guid.Empty here. ToString then prints only the render id, and
            // equality is unaffected.
            return new RhinoMaterialId
            {
                RenderMaterialId = material.Id
            };
        }

        #endregion Methods
    }
}
