namespace Eltador.Gui.GraphicsDriverVersionCheck
{
    /// <summary>
    /// Provides a check of the graphics driver version.
    /// </summary>
    public interface IGraphicsDriverVersionCheck
    {
        /// <summary>
        /// Performs the graphics driver version check.
        /// </summary>
        /// <returns>The result of the check.</returns>
        bool Check();
    }
}
