namespace Eltador.WebServices.Options;

/// <summary>
/// A request or record keyed by a Guid.
/// </summary>
public interface IGuid
{
    Guid Guid { get; set; }
}
