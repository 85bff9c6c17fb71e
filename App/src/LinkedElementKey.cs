/*
 * An immutable value key pairing a linked project id with an element id, comparing and hashing
 * both parts so it can index dictionaries and sets.
 */
namespace App
{
   using System;
   using Autodesk.Revit.DB;

   public struct LinkedElementKey : IEquatable<LinkedElementKey>
   {
      private readonly ElementId _linkedProjectId;
      private readonly ElementId _elementId;

      public LinkedElementKey( ElementId linkedProjectId, ElementId elementId )
      {
         _linkedProjectId = linkedProjectId;
         _elementId = elementId;
      }

      public ElementId LinkedProjectId => _linkedProjectId;
      public ElementId ElementId => _elementId;

      /// <summary>
      /// The static object.Equals handles null ids, so a default key equals another default key.
      /// </summary>
      public bool Equals( LinkedElementKey other ) =>
         Equals( LinkedProjectId, other.LinkedProjectId ) && Equals( ElementId, other.ElementId );

      public override bool Equals( object obj )
      {
         if ( ReferenceEquals( null, obj ) )
         {
            return false;
         }

         return obj is LinkedElementKey element && Equals( element );
      }

      public override int GetHashCode()
      {
         // Unchecked lets the multiply wrap on overflow rather than throw; null parts hash as
         // zero, and the 397 multiplier means swapping the two ids usually changes the hash.
         unchecked
         {
            return ( (LinkedProjectId != null ? LinkedProjectId.GetHashCode() : 0) * 397 ) ^
                   (ElementId != null ? ElementId.GetHashCode() : 0);

         }
      }

      public static bool operator ==( LinkedElementKey l, LinkedElementKey r ) => l.Equals( r );

      public static bool operator !=( LinkedElementKey l, LinkedElementKey r ) => !l.Equals( r );

      public override string ToString() => $"Project {LinkedProjectId} - Element {ElementId}";
   }
}
