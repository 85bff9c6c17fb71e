namespace Eltador.Sketchup.SketchupApi.Sketchup
{
    /// <summary>
    /// What holds an entities collection: the model or a component definition.
    /// </summary>
    public interface IEntitiesHost
    {
    }
}
