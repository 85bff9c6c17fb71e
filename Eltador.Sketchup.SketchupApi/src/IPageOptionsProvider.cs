namespace Eltador.Sketchup.SketchupApi.Sketchup
{
    /// <summary>
    /// The model's page (scene) options.
    /// </summary>
    public interface IPageOptionsProvider
    {
        bool ShowTransition { get; set; }
    }
}
