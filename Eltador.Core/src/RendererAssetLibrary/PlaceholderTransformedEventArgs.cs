/*
 * Event data that carries a renderer instance id and its 4x4 GlmSharp transformation matrix. Both
 * values are fixed when the object is constructed.
 */
using Eltador.Renderer;
using GlmSharp;
using System;

namespace Eltador.RendererAssetLibrary
{
    public class PlaceholderTransformedEventArgs : EventArgs
    {
        public RendererInstanceId RendererInstanceId { get; }
        public mat4 TransformationMatrix { get; }

        public PlaceholderTransformedEventArgs(RendererInstanceId rendererInstanceId, mat4 transformationMatrix)
        {
            RendererInstanceId = rendererInstanceId;
            TransformationMatrix = transformationMatrix;
        }
    }
}
