namespace Eltador.RendererApi
{
    /// <summary>
    /// Not as flags, but rather as combinations of set flags
    /// </summary>
    public enum EntityInteractionEventKind : uint
    {
        /// <summary>
        /// Each value is a single bit even without [Flags]; a received value can combine several
        /// bits.
        /// </summary>
        MOUSE_ENTERED = 1,
        MOUSE_LEFT = 2,
        CLICKED = 4,
        BEGIN_MOUSEOVER = 8,
        END_MOUSEOVER = 16
    }
}
