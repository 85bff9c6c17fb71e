namespace Eltador.Sketchup.SketchupApi.Sketchup
{
    /// <summary>
    /// The model's options.
    /// </summary>
    public interface IOptionsManager
    {
        IPageOptionsProvider PageOptions { get; }
    }
}
