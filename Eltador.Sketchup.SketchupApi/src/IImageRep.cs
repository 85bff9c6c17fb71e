namespace Eltador.Sketchup.SketchupApi.Sketchup
{
    /// <summary>
    /// The pixels of a texture image; each row ends with RowPadding bytes.
    /// </summary>
    public interface IImageRep
    {
        int BitsPerPixel { get; }
        int Height { get; }
        int Width { get; }
        int RowPadding { get; }
        byte[] GetData();
    }
}
