namespace Eltador.Cad.Materials;

/// <summary>
/// Marked serializable, so renaming or reordering members can change stored values.
/// </summary>
[Serializable]
public enum SlotSource
{
    /// <summary>
    /// Selects which channels of a texture feed a material slot; the single-channel members pick
    /// one channel out of a color image.
    /// </summary>
    Default,   /*!< default values according to type */
    RGB,       /*!< source uses the full color */
    RGBA,      /*!< source has additional alpha channel */
    Red,       /*!< source is only red channel */
    Green,     /*!< source is only green channel */
    Blue,      /*!< source is only blue channel */
    Alpha      /*!< source is only alpha channel */
}
