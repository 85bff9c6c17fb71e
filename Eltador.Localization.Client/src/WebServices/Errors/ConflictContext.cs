namespace Eltador.WebServices.Errors;

/// <summary>
/// Base of the details a service sends when a request conflicts with what it holds.
/// </summary>
public class ConflictContext
{
}
