/*
 * Wraps a native ComponentDefinition2 as a read-only definition whose name is read from the native
 * object. Its entities and billboard behavior are built as new wrappers on each access. Instance
 * lookup, renaming and saving throw NotSupportedException.
 */
using System;

namespace SceneModel
{
    public class ComponentDefinition : SceneObject, IComponentDefinition, IModelObject, IElement
    {
        private readonly ComponentDefinition2 native;

        public ComponentDefinition(ModelDocument2 model, ComponentDefinition2 native) : base(model, (DrawingElement)native, null)
        {
            this.native = native;
        }

        /// <summary>
        /// This definition is passed as the collection's parent, so elements read from it report
        /// IsTopLevel as false.
        /// </summary>
        public IEntityCollection Entities => new EntityCollection(NativeModel, native.Entities, this);
        
        public IBillboardBehavior Behavior => new BillboardBehavior(native.Behavior);

        public IComponentInstance[] GetInstances()
        {
            throw new NotSupportedException();
        }

        public string Name
        {
            get { return native.Name; }
            set { throw new NotSupportedException(); }
        }

        public string Path => null;
        
        public void SaveAs(string filePath)
        {
            throw new NotSupportedException();
        }
    }
}
