namespace Eltador;

/// <summary>
/// The base address of one web service. Clients join their relative paths to it on every request, so an endpoint whose
/// address follows the selected environment moves all of its clients at once.
/// </summary>
public interface IWebServiceEndpoint
{
    /// <summary>
    /// The base address; it ends in a slash so relative paths are appended to it.
    /// </summary>
    Uri Uri { get; }
}
