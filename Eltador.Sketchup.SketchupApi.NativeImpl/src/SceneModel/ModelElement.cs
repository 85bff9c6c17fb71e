/*
 * Base for the scene-model wrappers, holding the owning model, the native entity, an id built from
 * the entity's reference and a parent element. AttributeDictionary searches the native entity's
 * dictionaries by name and wraps the match; asking it to create one throws NotSupportedException.
 * IsDeleted is always false.
 */
using System;

namespace SceneModel
{
    public abstract class ModelElement : IElement
    {
        private readonly ModelDocument2 nativeModel;
        private readonly Entity native;
        private readonly ElementId persistentId;
        private readonly IElement parent;

        protected ModelElement(ModelDocument2 nativeModel, Entity native, IElement parent)
        {
            this.nativeModel = nativeModel;
            this.native = native;
            // The id is computed once here, and Id returns this stored value on every read.
            this.persistentId = new ElementId(native.Reference);
            this.parent = parent;
        }

        protected ModelDocument2 NativeModel => nativeModel;

        public ElementId Id => persistentId;

        public ModelDocument Model => NativeModel;

        public bool IsDeleted => false;

        public IAttributeDictionary AttributeDictionary(string name, bool create = false)
        {
            if (create)
            {
                throw new NotSupportedException();
            }
            else
            {
                Entity drawingElement = native;
                // The scan returns on the first name match, so among duplicate names only the
                // first dictionary is found; no match gives null.
                foreach (AttributeDictionary dictionary in drawingElement.GetDictionaries())
                {
                    if (dictionary.Name == name)
                        return new NativeAttributeDictionary(NativeModel, dictionary, this);
                }

                return null;
            }
        }

        public IElement Parent
        {
            get
            {
                return parent;
            }
        }
    }
}
