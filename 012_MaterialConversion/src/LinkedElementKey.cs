/*
 * An immutable value key that pairs a linked project id with an element id, for use in hash-based
 * collections and equality checks. Equality compares both ids, and the hash combines both, so
 * equal keys always hash alike. A default instance has two null ids and equals any other default
 * instance.
 */
using System;
using Autodesk.Revit.DB;

namespace MaterialConversion
{
    public struct LinkedElementKey : IEquatable<LinkedElementKey>
    {
        private readonly ElementId linkedProjectId;
        private readonly ElementId elementId;


        public LinkedElementKey(ElementId linkedProjectId, ElementId elementId)
        {
            this.linkedProjectId = linkedProjectId;
            this.elementId = elementId;
        }

        public ElementId LinkedProjectId
        {
            get { return linkedProjectId; }
        }

        public ElementId ElementId
        {
            get { return elementId; }
        }

        #region Equality members

        public bool Equals(LinkedElementKey other)
        {
            // The static object.Equals returns true when both ids are null and returns false when
            // only one is, so neither null id throws here.
            return Equals(LinkedProjectId, other.LinkedProjectId) && Equals(ElementId, other.ElementId);
        }

        public override bool Equals(object obj)
        {
            // Only boxed LinkedElementKey values can match. Null or any other type gives false.
            return !ReferenceEquals(null, obj) && obj is LinkedElementKey && Equals((LinkedElementKey) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 before the XOR keeps swapped id pairs from always colliding.
                // The unchecked block lets the product wrap around instead of throwing.
                return ((LinkedProjectId != null ? LinkedProjectId.GetHashCode() : 0) * 397) ^ (ElementId != null ? ElementId.GetHashCode() : 0);
            }
        }

        public static bool operator ==(LinkedElementKey left, LinkedElementKey right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(LinkedElementKey left, LinkedElementKey right)
        {
            return !left.Equals(right);
        }

        #endregion

        public override string ToString()
        {
            // Fills a resource-supplied template with the project id first and the element id
            // second.
            return string.Format(StringResources.ReadString(5340), LinkedProjectId, ElementId);
        }
    }
}
