namespace Eltador.WebServices.Filters;

/// <summary>
/// Base of the filters a collection is read with; an unset member does not filter.
/// </summary>
public class FilterRequest
{
    public OneOrMany<Guid> Guids { get; set; }
}
