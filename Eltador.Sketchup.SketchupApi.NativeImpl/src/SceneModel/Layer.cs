/*
 * Wraps a native Layer2 as a read-only layer, reading its visibility and name directly from the
 * native object. IsLayerZero compares native handles with the model's LayerZero, so two separate
 * wrappers over the same native layer give the same answer.
 */
namespace SceneModel
{
    using System;

    public class Layer : ModelElement,
                         ILayer,
                         IElement
    {
        private readonly Layer2 nativeLayerRef;
        #region Constructors
        public Layer(ModelDocument2 nativeModel,
                     Layer2 native,
                     IElement parent) : base(nativeModel, (Entity)native, parent) 
        {
            nativeLayerRef = native;
        }
        #endregion


        #region Properties (Readonly, Public)
        public Boolean IsVisible
        {
            get
            {
                return
                    nativeLayerRef.IsVisible;
            }
        }

        public Boolean IsLayerZero
        {
            get
            {
                // Handles are compared because layers are wrapped anew on each access, so the
                // wrapper objects themselves would never be equal.
                return
                    nativeLayerRef.Handle
                    ==
                    NativeModel.LayerZero.Handle;
            }
        }

        public String Name
        {
            get
            {
                return nativeLayerRef.Name;
            }
        }
        #endregion
    }
}
