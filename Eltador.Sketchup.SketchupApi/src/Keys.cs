namespace Eltador.Sketchup.SketchupApi.Sketchup
{
    /// <summary>
    /// Key codes a tool receives; the arrow keys lock an inference to an axis (virtual-key codes of the
    /// right, left and up arrows).
    /// </summary>
    public enum Keys
    {
        ToggleGreen = 37,
        ToggleBlue = 38,
        ToggleRed = 39,
    }
}
