namespace Eltador.BimTrack.Integration.DTOs
{
    /// <summary>
    /// Represents the kind of view of a viewpoint
    /// </summary>
    public enum ViewType
    {
        Perspective,
        Isometric
    }
}
