namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// What a render object stands for when it is not plain geometry.
    /// </summary>
    public abstract record ObjectProxyData;

    /// <summary>
    /// The object is the site model.
    /// </summary>
    public record SiteModel : ObjectProxyData;

    /// <summary>
    /// The object is a billboard, optionally turned to face the camera.
    /// </summary>
    public record BillBoard : ObjectProxyData
    {
        public bool AutoRotate { get; init; }
    }
}
