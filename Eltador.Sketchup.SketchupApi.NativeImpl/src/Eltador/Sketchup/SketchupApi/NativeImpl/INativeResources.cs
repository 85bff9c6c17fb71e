/*
 * Exposes one folder path and must be disposed, as IDisposable requires.
 */
using System;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    public interface INativeResources : IDisposable
    {
        string Folder { get; }
    }
}
