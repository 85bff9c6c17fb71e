namespace Eltador.WebServices;

/// <summary>
/// A CRUD client that uses one request type for create, ensure and patch.
/// </summary>
public interface ICrudApiClient<TResponse, TEnsure, TFilter> : ICrudApiClient<TResponse, TEnsure, TEnsure, TEnsure, TFilter>
{
}
