/*
 * Base for drawable elements that adds the native DrawingElement view and the entity collection
 * that hosts the element. ModelElement receives a null parent, so the host collection, not Parent,
 * records where the object sits. Visibility inverts the native Hidden flag, and layer and material
 * are wrapped on each read, with null for a zero handle.
 */
using GlmSharp;
using System;

namespace SceneModel
{
    public abstract class SceneObject : ModelElement, IModelObject, IElement
    {
        private readonly DrawingElement native;
        private readonly IEntityCollection host;

        protected SceneObject(ModelDocument2 nativeModel, DrawingElement native, IEntityCollection host) : base(nativeModel, (Entity)native, null)
        {
            this.native = native;
            this.host = host;
        }
        
        public bool IsVisible => !native.Hidden;
        /// <summary>
        /// True when the host collection has no parent definition, as for a collection created with
        /// a null parent.
        /// </summary>
        public bool IsTopLevel => Host.ParentDefinition == null;

        public ILayer Layer
        {
            get
            {
                Layer2 layerRef = native.Layer;
                // A zero handle means no layer is assigned, so the result is null.
                if (layerRef.Handle == IntPtr.Zero)
                    return null;

                return new Layer(NativeModel, layerRef, null);
            }
        }

        public IMaterial Material
        {
            get
            {
                Material materialRef = native.Material;
                // A zero handle means no material is assigned, so the result is null.
                if (materialRef.Handle == IntPtr.Zero)
                    return null;

                return new MaterialAdapter(NativeModel, materialRef, null);
            }
        }

        public Tuple<dvec3, dvec3> Bounds => throw new NotSupportedException();

        public IEntityCollection Host => host;
    }
}
