/*
 * Supplies extra rendering asset paths and raises Changed when they change.
 */
using System;

namespace Eltador.Revit.Plugin
{
   public interface IAdditionalRenderingAssetPaths
   {
      event EventHandler Changed;
      string[] GetPaths();
   }
}
