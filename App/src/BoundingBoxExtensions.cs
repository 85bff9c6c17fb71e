/*
 * Extension helpers for Revit bounding boxes: GetCorners expands Min and Max into the eight box
 * corners, GetOutline pushes those corners through a given transform and takes their axis-aligned
 * extent, and AreEquivalent compares two boxes within Revit's tolerances.
 */
namespace App
{
   using Autodesk.Revit.DB;
   using System;
   using System.Collections.Generic;

   public static class BoundingBoxExtensions
   {
      public static List<XYZ> GetCorners( this BoundingBoxXYZ self )
      {
         List<XYZ> cornerPoints = new List<XYZ>(8);
         // Placeholders give the list a count of eight, since the indexer below throws on any
         // index at or past Count.
         for ( int i = 0; i < 8; i++ )
         {
            cornerPoints.Add( new XYZ() );
         }

         cornerPoints[0] = new XYZ( self.Max.X, self.Max.Y, self.Max.Z );
         cornerPoints[7] = new XYZ( self.Min.X, self.Min.Y, self.Min.Z );

         // Corners i and 7-i are diagonal opposites, e.g. corner 1 is (maxX, maxY, minZ) and
         // corner 6 is (minX, minY, maxZ).
         cornerPoints[1] = new XYZ( cornerPoints[0].X, cornerPoints[0].Y, cornerPoints[7].Z );
         cornerPoints[2] = new XYZ( cornerPoints[7].X, cornerPoints[0].Y, cornerPoints[7].Z );
         cornerPoints[3] = new XYZ( cornerPoints[7].X, cornerPoints[0].Y, cornerPoints[0].Z );
         cornerPoints[4] = new XYZ( cornerPoints[0].X, cornerPoints[7].Y, cornerPoints[7].Z );
         cornerPoints[5] = new XYZ( cornerPoints[0].X, cornerPoints[7].Y, cornerPoints[0].Z );
         cornerPoints[6] = new XYZ( cornerPoints[7].X, cornerPoints[7].Y, cornerPoints[0].Z );

         return cornerPoints;
      }

      public static Outline GetOutline( this BoundingBoxXYZ self, Transform newTransform )
      {
         var points = self.GetCorners();
         // Infinite seeds let the first transformed corner set every bound.
         double minX = double.PositiveInfinity;
         double minY = double.PositiveInfinity;
         double minZ = double.PositiveInfinity;
         double maxX = double.NegativeInfinity;
         double maxY = double.NegativeInfinity;
         double maxZ = double.NegativeInfinity;
         // Example: a 90° rotation about Z maps a box from (0,0,0) to (2,1,1) onto corners whose
         // extent gives an outline from (-1,0,0) to (0,2,1).
         for ( int i = 0; i < 8; i++ )
         {
            var transformed = newTransform.OfPoint( points[i] );
            minX = Math.Min( transformed.X, minX );
            minY = Math.Min( transformed.Y, minY );
            minZ = Math.Min( transformed.Z, minZ );
            maxX = Math.Max( transformed.X, maxX );
            maxY = Math.Max( transformed.Y, maxY );
            maxZ = Math.Max( transformed.Z, maxZ );
         }

         return new Outline( new XYZ( minX, minY, minZ ), new XYZ( maxX, maxY, maxZ ) );
      }

      public static bool AreEquivalent( this BoundingBoxXYZ left, BoundingBoxXYZ right ) =>
         left.Min.IsAlmostEqualTo( right.Min ) && left.Max.IsAlmostEqualTo( right.Max ) && left.Transform.AlmostEqual( right.Transform );
   }
}
