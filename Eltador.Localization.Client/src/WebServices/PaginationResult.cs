namespace Eltador.WebServices;

/// <summary>
/// One page of a collection and the number of records in the whole (filtered) collection.
/// </summary>
public class PaginationResult<T>
{
    public int Page { get; set; }

    public int PageSize { get; set; }

    public int TotalCount { get; set; }

    public ICollection<T> Values { get; set; }
}
