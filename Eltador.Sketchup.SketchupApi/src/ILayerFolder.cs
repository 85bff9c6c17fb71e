namespace Eltador.Sketchup.SketchupApi.Sketchup
{
    /// <summary>
    /// A folder of layers (tags); Folder is the parent folder or null.
    /// </summary>
    public interface ILayerFolder : IEntity
    {
        bool IsVisible { get; }
        ILayerFolder[] Folders { get; }
        ILayerFolder Folder { get; }
        ILayer[] Layers { get; }
    }
}
