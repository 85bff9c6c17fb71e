/*
 * Keeps modified materials and the ids of removed materials; unlike the entity and layer change
 * sets, it has no list for added items. Callers fill both lists in place through the getters.
 */
using Eltador.VideoRecording;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace LightEditing
{
    public class MaterialChangeSet
    {
        private readonly List<IMaterial> modifiedMaterials = new List<IMaterial>();
        private readonly List<ElementId> removedMaterialIds = new List<ElementId>();

        public List<IMaterial> ModifiedMaterials
        {
            get { return modifiedMaterials; }
        }

        public List<ElementId> RemovedMaterialIds
        {
            get { return removedMaterialIds; }
        }
    }
}
