/*
 * Exposes a native reference as an instance reference. It casts the reference to ComponentInstance
 * and passes definition, entities and transformation through to an inner ComponentInstance2 that
 * shares the same model and host.
 */
using GlmSharp;

namespace SceneModel
{
    public class InstanceReference : SceneObject, IInstanceReference, IModelObject, IElement
    {
        private readonly ComponentInstance2 _instanceProxy;

        public InstanceReference(ModelDocument2 nativeModel, NativeReference nativeReference, IEntityCollection host) : base(nativeModel, (DrawingElement)nativeReference, host)
        {
            _instanceProxy = new ComponentInstance2(nativeModel, (ComponentInstance)nativeReference, host);
        }

        public IComponentDefinition Definition => _instanceProxy.Definition;

        /// <summary>
        /// Each access builds a new definition wrapper and a new entity collection whose parent is
        /// that definition.
        /// </summary>
        public IEntityCollection Entities => _instanceProxy.Definition.Entities;

        public mat4 Transformation => _instanceProxy.Transformation;
    }
}
