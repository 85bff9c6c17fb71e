namespace Eltador.Cad;

/// <summary>
/// Tells a consumer why its host is going away. A value outside these members can still arrive,
/// because enums are not range-checked.
/// </summary>
public enum ConsumerShutdownReason
{
    CadClosed,
    CadCrashed,
    ApplicationExited,
}
