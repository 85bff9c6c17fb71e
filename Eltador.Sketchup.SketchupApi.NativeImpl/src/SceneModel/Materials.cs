/*
 * Wraps native materials in IMaterial adapters and exposes a model's materials as a collection.
 * MaterialCollection asks the native model for its materials on each GetAllMaterials call and
 * wraps every one in a fresh MaterialAdapter tied to the same document. The adapter reads name,
 * color, opacity, type and texture straight from the native material. Setting color or opacity,
 * replacing a texture and registering observers throw NotSupportedException.
 */
using System;
using System.Linq;
using GlmSharp;
using Eltador.Sketchup.SketchupApi.Infrastructure;
using Eltador.Common.Extensions;
using Eltador.Sketchup.SketchupApi.Types;
using Eltador.Sketchup.SketchupApi.Scene;

namespace SceneModel
{
    public class MaterialAdapter : ModelElement,
        IMaterial, IElement
    {
        private readonly Material _material;
        public MaterialAdapter(
            ModelDocument2 model,
            Material material,
            IElement container
        ) : base(model, material, container)
        {
            _material = material;
        }

        public double Alpha
        {
            get { return _material.Opacity; }
            // Assigning throws NotSupportedException, as does setting Color, so opacity and color
            // can only be read from the native material.
            set { throw new NotSupportedException(); }
        }
        public IColor Color
        {
            get { return _material.Color; }
            set { throw new NotSupportedException(); }
        }
        public MaterialType MaterialType
        {
            // This is a numeric cast: the native type value becomes the MaterialType member with
            // the same underlying number.
            get { return (MaterialType)_material.Type; }
        }
        public ColorizeTypeEnum ColorizeType
        {
            // The value is held only in this adapter's field and is never passed to the native
            // material. A new adapter from GetAllMaterials starts at the enum's default.
            get { return _colorizeType; }
            set { _colorizeType = value; }
        }
        public double[] ColorizeDeltas
        {
            get { throw new NotImplementedException(); }
        }
        public string Name
        {
            get { return _material.Name; }
        }
        public string DisplayName
        {
            get { return this.Name; }
        }
        public ITexture Texture {
            get {
                var tex = _material.Texture;
                // A zero native handle means the material has no texture, so callers get null
                // instead of a wrapper. Otherwise each read builds a new ModelTexture whose
                // container is this adapter.
                if (tex.Handle == IntPtr.Zero) return null;
                return new ModelTexture(
                    this.NativeModel,
                    tex,
                    this
                );
            }
        }
        public bool UsesAlpha
        {
            get { return _material.UseOpacity; }
        }

        public void SetTexture(string filename)
        {
            throw new NotSupportedException();
        }

        ColorizeTypeEnum _colorizeType;
    }

    public class MaterialCollection : IMaterials
    {
        readonly ModelDocument2 _model;
        readonly Model _nativeModel;

        public MaterialCollection(
            ModelDocument2 model,
            Model nativeModel
        )
        {
            this._model = model;
            this._nativeModel = nativeModel;
        }

        public IMaterial[] GetAllMaterials()
        {
            // Each call returns new adapters, each passed a null container.
            return _nativeModel.GetMaterials().Select(material =>
                (IMaterial)new MaterialAdapter(
                    _model,
                    material,
                    null
                )
            ).ToArray();
        }

        public void AddObserver(
            IMaterialsObserver observer
        )
        {
            throw new NotSupportedException();
        }

        public void RemoveObserver(
            IMaterialsObserver observer
        )
        {
            throw new NotSupportedException();
        }

        public IMaterial Current
        {
            // This always returns null, so no current material is ever reported.
            get { return null; }
        }
    }
}
