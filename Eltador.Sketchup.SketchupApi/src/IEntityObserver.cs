namespace Eltador.Sketchup.SketchupApi.Sketchup
{
    /// <summary>
    /// Observer of a single entity.
    /// </summary>
    public interface IEntityObserver
    {
        void OnChangeEntity(IEntity entity);
        void OnEraseEntity(IEntity entity);
    }
}
