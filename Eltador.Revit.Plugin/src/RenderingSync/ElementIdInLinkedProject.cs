/*
 * Key for an element in a linked Revit document, pairing the link instance's id with the element's
 * id in that document, with value equality on both parts; ReloadMaterials resolves it through the
 * link instance.
 */
using System;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.RenderingSync
{
    /// <summary>
    ///     This struct is used as a materials collection key if the elements live
    ///     in a linked revit instance and itsown element ids are not unique.
    /// </summary>
    public struct ElementIdInLinkedProject : IEquatable<ElementIdInLinkedProject>
    {
        public ElementIdInLinkedProject(ElementId linkedProjectId, ElementId elementId)
        {
            LinkedProjectId = linkedProjectId;
            ElementId = elementId;
        }

        public ElementId LinkedProjectId { get; }
        public ElementId ElementId { get; }

        public bool Equals(ElementIdInLinkedProject other)
        {
            // object.Equals treats two null ids as equal, so a default instance equals another
            // default instance.
            return Equals(LinkedProjectId, other.LinkedProjectId) && Equals(ElementId, other.ElementId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            return obj is ElementIdInLinkedProject && Equals((ElementIdInLinkedProject)obj);
        }

        /// <summary>
        /// Multiplies the first hash by 397 and XORs in the second, with null parts hashing as 0;
        /// unchecked lets the multiplication wrap instead of throwing on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return ((LinkedProjectId != null ? LinkedProjectId.GetHashCode() : 0) * 397)
                    ^ (ElementId != null ? ElementId.GetHashCode() : 0);
            }
        }

        public static bool operator ==(ElementIdInLinkedProject left, ElementIdInLinkedProject right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ElementIdInLinkedProject left, ElementIdInLinkedProject right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Formats as the link instance id, a slash and the element id.
        /// </summary>
        public override string ToString()
        {
            return $"{LinkedProjectId}/{ElementId}";
        }
    }
}
