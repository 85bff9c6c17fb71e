/*
 * Supplies additional rendering asset paths as an array, with a Changed event for subscribers.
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
