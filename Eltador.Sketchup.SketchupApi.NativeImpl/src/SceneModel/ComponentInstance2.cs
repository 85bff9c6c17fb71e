/*
 * Wraps a native ComponentInstance, giving its definition as a fresh ComponentDefinition wrapper
 * and its native transform as a GlmSharp mat4; setting the transformation throws.
 */
using GlmSharp;
using System;

namespace SceneModel
{
    public class ComponentInstance2 : SceneObject, IComponentInstance, IModelObject, IElement
    {
        private readonly ComponentInstance nativeInstance;

        public ComponentInstance2(ModelDocument2 nativeModel, ComponentInstance nativeInstance, IEntityCollection host) : base(nativeModel, (DrawingElement)nativeInstance, host)
        {
            this.nativeInstance = nativeInstance;
        }

        public IComponentDefinition Definition => new ComponentDefinition(NativeModel, nativeInstance.Definition);

        public mat4 Transformation
        {
            // The matrix is rebuilt from the native transform on every read, so changing the
            // returned mat4 does not change the model.
            get { return MatrixConversions.BuildMatrix(nativeInstance.Transform); }
            set { throw new NotSupportedException(); }
        }
    }
}
