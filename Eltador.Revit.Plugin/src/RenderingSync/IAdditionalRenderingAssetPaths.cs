/*
 * Exposes a path array with nullable entries and a Changed event.
 */
using System;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public interface IAdditionalRenderingAssetPaths
    {
        event EventHandler Changed;
        string?[] GetPaths();
    }
}
