namespace Eltador.Rhino.Plugin.Materials
{
    /// <summary>
    /// Tells whether an image file carries an alpha channel.
    /// </summary>
    public interface IAlphaMaskDetector
    {
        bool HasAlphaChannel(string filepath);
    }
}
