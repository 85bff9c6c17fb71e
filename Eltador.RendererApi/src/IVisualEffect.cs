namespace Eltador.RendererApi
{
    /// <summary>
    /// A highlight effect that the interaction API sends to the renderer. Each implementing struct
    /// carries one <see cref="VisualEffectAttribute"/> naming its effect; the struct itself is the
    /// native parameter block.
    /// </summary>
    public interface IVisualEffect
    {
    }
}
