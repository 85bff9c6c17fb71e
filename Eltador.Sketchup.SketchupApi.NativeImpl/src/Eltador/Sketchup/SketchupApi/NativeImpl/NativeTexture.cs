/*
 * Wraps a native texture, reading its pixel dimensions and scale once at construction. File name,
 * file writing and image-rep extraction are read through the handle.
 */
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    public class NativeTexture : NativeEntity, ITexture
    {
        private readonly SUTextureRef _handle;

        public NativeTexture(NativeSketchupModel model, SUTextureRef handle, IMaterial parent)
            : base(model, handle, parent)
        {
            _handle = handle;
            _handle.GetDimensions(out var width, out var height, out var s, out var t);
            // Width and height are 0.0254 divided by the native scale factors; with s = 0.01,
            // Width becomes 2.54.
            Width = 0.0254 / s;
            Height = 0.0254 / t;
            ImageWidth = (int) width;
            ImageHeight = (int) height;
            // AverageColor is fixed to opaque white rather than read from the texture.
            AverageColor = new gvec4<byte>(255, 255, 255, 255);
        }

        public double Height { get; private set; }
        public double Width { get; private set; }

        public int ImageHeight { get; }
        public int ImageWidth { get; }

        /// <summary>
        /// Changes only the managed Width and Height, not the native texture.
        /// </summary>
        public void SetSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public string FileName => _handle.FileName;

        public gvec4<byte> AverageColor { get; }

        public void Write(string filename, bool colorize = false)
        {
            _handle.WriteToFile(filename);
        }

        public IImageRep ImageRep(bool colorize = false)
        {
            var imageRepRef = _handle.ImageRep(colorize);

            var imageRep = new NativeImageRep(imageRepRef);
            // The ref is released only after the wrapper is constructed; releasing it first would
            // hand the constructor a released reference.
            imageRepRef.Release();

            return imageRep;
        }
    }
}
