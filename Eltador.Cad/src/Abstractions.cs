/*
 * Defines shared value types for the CAD layer. GeoLocation holds longitude, latitude and north
 * angle and compares them within a small fixed tolerance. ObjectInvalidException builds its
 * message from the invalid object's name and keeps that name for callers. ProgressInfo pairs a
 * percentage with a text description.
 */
using System;
using System.Collections.Immutable;

namespace Eltador.Cad
{
    public sealed class GeoLocation : IEquatable<GeoLocation>
    {
        public required double Longitude { get; init; }
        public required double Latitude { get; init; }
        public required double NorthAngle { get; init; }
        
        /// <summary>
        /// Absolute tolerance per component. For example, longitudes 10.00000001 and 10.00000005
        /// differ by 4e-8, which is below 1e-7, so they compare as equal.
        /// </summary>
        private const double EqualityTolerance = 0.0000001;
        
        public bool Equals(GeoLocation? other)
        {
            if(other == null)
                return false;
            
            if(ReferenceEquals(this, other))
                return true;
            
            // All three components must each differ by strictly less than the tolerance for the
            // locations to be equal.
            return Math.Abs(Longitude - other.Longitude) < EqualityTolerance
                   && Math.Abs(Latitude - other.Latitude) < EqualityTolerance
                   && Math.Abs(NorthAngle - other.NorthAngle) < EqualityTolerance;
        }
        
        public override bool Equals(object? obj)
        {
            if(ReferenceEquals(this, obj))
                return true;
            
            // The pattern match rejects null and objects of any other type before the typed
            // comparison runs.
            return obj is GeoLocation location && Equals(location);
        }
        
        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplication binds tighter than XOR, so this is (Longitude hash * 397) ^
                // Latitude hash; unchecked lets the multiplication wrap on overflow instead of
                // throwing.
                var hashCode = Longitude.GetHashCode() * 397 ^ Latitude.GetHashCode();
                hashCode = hashCode * 397 ^ NorthAngle.GetHashCode();
                return hashCode;
            }
        }
    }
    
    /// <summary>
    /// Each typed constructor reads the object's Name both into the message text and into
    /// ObjectName.
    /// </summary>
    public sealed class ObjectInvalidException : Exception
    {
        public string ObjectName { get; }
        
        public ObjectInvalidException(Materials.ICadMaterial material) : base($"The material {material.Name} is invalid.")
        {
            ObjectName = material.Name;
        }
        
        public ObjectInvalidException(Views.ICadView view) : base($"The view {view.Name} is invalid.")
        {
            ObjectName = view.Name;
        }
        
        public ObjectInvalidException(Bim.IBimElement bimElement) : base($"The bim element {bimElement.Name} is invalid.")
        {
            ObjectName = bimElement.Name;
        }
        
        /// <summary>
        /// Use this constructor when the message must be custom rather than the generated "is
        /// invalid" text.
        /// </summary>
        public ObjectInvalidException(string message, string objectName) : base(message)
        {
            ObjectName = objectName;
        }
    }

    /// <summary>
    /// Represents progress information for asynchronous operations.
    /// </summary>
    /// <param name="Progress">The progress percentage (0-100).</param>
    /// <param name="Description">A human-readable description of the current operation.</param>
    public sealed record ProgressInfo(int Progress, string Description);
}
