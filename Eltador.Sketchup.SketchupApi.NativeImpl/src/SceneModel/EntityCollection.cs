/*
 * Adapts a native Entities container into IElement wrappers tied to one model and an optional
 * parent definition. ToArray reads faces, component instances and references from the native side
 * and wraps each in a new Face, ComponentInstance2 or InstanceReference whose host is this
 * collection. Nothing is cached, so each call builds new objects. Observers and geometry editing
 * throw NotSupportedException.
 */
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SceneModel
{
    public class EntityCollection : IEntityCollection
    {
        private readonly Entities native;
        private readonly ModelDocument2 nativeModel;
        /// <summary>
        /// SceneObject.IsTopLevel treats a null value here as top level.
        /// </summary>
        private readonly IComponentDefinition parentDefinition;

        public EntityCollection(ModelDocument2 model, Entities native, IComponentDefinition parentDefinition)
        {
            this.nativeModel = model;
            this.native = native;
            this.parentDefinition = parentDefinition;
        }

        public IComponentDefinition ParentDefinition => parentDefinition;

        public IElement[] ToArray()
        {
            // All three native lists are fetched before any wrapper is made.
            var facesNative = native.GetFaces();
            var instancesNative = native.GetInstances();
            var referencesNative = native.GetReferences();

            var drawingElements = new List<IElement>();

            // The result is grouped as faces, then instances, then references, so an element's
            // index depends on the groups before it: with 2 faces and 1 instance, the first
            // reference lands at index 3.
            drawingElements.AddRange(facesNative.Select(f => new Face(nativeModel, f, this)));
            drawingElements.AddRange(instancesNative.Select(i => new ComponentInstance2(nativeModel, i, this)));
            drawingElements.AddRange(referencesNative.Select(r => new InstanceReference(nativeModel, r, this)));

            return drawingElements.ToArray();
        }
        
        public void AddObserver(IModelObserver observer)
        {
            throw new NotSupportedException();
        }

        public void RemoveObserver(IModelObserver observer)
        {
            throw new NotSupportedException();
        }
        
        public void ClearAndAddFaces(vec3[] points, int[] triangleIndices)
        {
            throw new NotSupportedException();
        }
        
        public void AddBoundingBoxEdges(dvec3 min, dvec3 max)
        {
            throw new NotSupportedException();
        }
    }
}
