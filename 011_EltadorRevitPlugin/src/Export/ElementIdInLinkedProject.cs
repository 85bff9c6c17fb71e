/*
 * Pairs the id of a linked project with the id of an element inside it. The pair gives a value key
 * that distinguishes elements whose own ids coincide across different links.
 */
using System;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.Export
{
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
            // Static object.Equals treats two null ids as equal and otherwise defers to
            // ElementId.Equals, so either field may be null.
            return Equals(LinkedProjectId, other.LinkedProjectId) && Equals(ElementId, other.ElementId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            return obj is ElementIdInLinkedProject && Equals((ElementIdInLinkedProject) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the two field hashes by multiplying by 397 and XOR-ing. A null field
                // counts as 0, and unchecked lets the product wrap on overflow instead of
                // throwing.
                return ((LinkedProjectId != null ? LinkedProjectId.GetHashCode() : 0) * 397) ^ (ElementId != null ? ElementId.GetHashCode() : 0);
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

        public override string ToString()
        {
            return $"{LinkedProjectId}/{ElementId}";
        }
    }
}
