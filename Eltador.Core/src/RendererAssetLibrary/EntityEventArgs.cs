namespace Eltador.RendererAssetLibrary
{
    /// <summary>
    /// Event data of <see cref="RendererAssetInteractionController.EntityDeleted"/>.
    /// </summary>
    public class EntityEventArgs : EventArgs
    {
    }
}
