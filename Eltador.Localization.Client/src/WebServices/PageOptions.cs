namespace Eltador.WebServices;

/// <summary>
/// Which page of a collection to read; pages count from 0.
/// </summary>
public class PageOptions
{
    /// <summary>
    /// One page that holds every record.
    /// </summary>
    public static PageOptions LoadAll => new() { Page = 0, PageSize = int.MaxValue };

    public int Page { get; set; }

    public int PageSize { get; set; }
}
