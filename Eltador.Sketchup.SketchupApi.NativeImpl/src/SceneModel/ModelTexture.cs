/*
 * Wraps a native texture as an ITexture element whose container is a material. It reads the
 * texture's scale once at construction to derive width and height, and it exposes the native file
 * name and export.
 */
using GlmSharp;
using Eltador.Sketchup.SketchupApi.Infrastructure;
using Eltador.Sketchup.SketchupApi.Types;

namespace SceneModel
{
    public class ModelTexture : ModelElement,
        ITexture, IElement
    {
        public ModelTexture(
            ModelDocument2 model,
            Texture texture,
            IMaterial material
        ) : base(model, texture, material)
        {
            _impl = texture;
            long pixelWidth, pixelHeight;
            double scaleX, scaleY;
            _impl.GetDimensions(out pixelWidth, out pixelHeight, out scaleX, out scaleY);

            // Each size is 0.0254 divided by the native scale on that axis; a scaleX of 0.5 gives
            // a width of 0.0508.
            _width = 0.0254 / scaleX;
            _height = 0.0254 / scaleY;

            // The average color is fixed to opaque white rather than computed from the pixels.
            _averageColor = new Color { R = 255, G = 255, B = 255, A = 255 };
        }

        public double Height
        {
            get { return _height; }
            private set { _height = value; }
        }

        public double Width
        {
            get { return _width; }
            private set { _width = value; }
        }

        /// <summary>
        /// This changes the stored size in this wrapper only; the native texture is not changed.
        /// </summary>
        public void SetSize(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }

        public string FilePath
        {
            get { return _impl.FileName; }
        }

        public IColor AverageColor {
            get { return _averageColor; }
        }

        public void LoadTexture(string fileName, bool create = false)
        {
            // Writes the native texture image to fileName; the create flag is not consulted.
            _impl.WriteToFile(fileName);
        }

        Texture _impl;

        double _height;
        double _width;

        IColor _averageColor;
    }
}
