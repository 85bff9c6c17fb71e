/*
 * Narrows a Revit point's double coordinates into a float GlmSharp vector.
 */
namespace App
{
   using Autodesk.Revit.DB;
   using GlmSharp;

   public static class XyzExtensions
   {
      public static vec3 ToVec3( this XYZ self ) => new vec3( (float)self.X, (float)self.Y, (float)self.Z );
   }
}
