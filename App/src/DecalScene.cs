/*
 * Holds a scene's component definitions and materials keyed by ElementKey; Decals stays null until
 * a registry is assigned.
 */
namespace App
{
   using System.Collections.Generic;
   using Autodesk.Revit.DB;

   public class DecalScene
   {
      public Dictionary<ElementKey, ComponentDefinition> Elements { get; } = new Dictionary<ElementKey, ComponentDefinition>();
      public Dictionary<ElementKey, EltadorMaterial> Materials { get; } = new Dictionary<ElementKey, EltadorMaterial>();
      public DecalRegistry Decals { get; set; }
   }
}
