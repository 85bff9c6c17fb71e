/*
 * Event data that names a renderer instance and the placeholder transformation operation change
 * reported for it. Both values are set once in the constructor and cannot change afterwards.
 */
using Eltador.Renderer;
using static Eltador.RendererApi.EltadorAPI;
using System;

namespace Eltador.RendererAssetLibrary
{
    public class PlaceholderTransformationStatusChangedEventArgs : EventArgs
    {
        public RendererInstanceId RendererInstanceId { get; }
        public PlaceholderTransformationOperationChange Operation { get; }

        public PlaceholderTransformationStatusChangedEventArgs(RendererInstanceId rendererInstanceId, PlaceholderTransformationOperationChange operation)
        {
            RendererInstanceId = rendererInstanceId;
            Operation = operation;
        }
    }
}
