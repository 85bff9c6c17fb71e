/*
 * Holds added and modified layers as whole Layer objects and removed layers only by ElementId, in
 * three lists created once with the object. The getters expose those same lists, so callers add to
 * them directly rather than replacing them.
 */
using System.Collections.Generic;
using Eltador.VideoRecording;
using System.Runtime.Remoting.Messaging;

namespace LightEditing
{
    public class LayerChangeSet
    {
        private readonly List<Layer> addedLayers = new List<Layer>();
        private readonly List<Layer> modifiedLayers = new List<Layer>();
        private readonly List<ElementId> removedLayerIds = new List<ElementId>();

        public List<Layer> AddedLayers
        {
            get { return addedLayers; }
        }

        public List<Layer> ModifiedLayers
        {
            get { return modifiedLayers; }
        }

        public List<ElementId> RemovedLayerIds
        {
            get { return removedLayerIds; }
        }
    }
}
